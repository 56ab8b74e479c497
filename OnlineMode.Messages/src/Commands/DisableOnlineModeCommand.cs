/*
 * Asks the online-mode context to leave online debugging; the header's type argument binds the reply to DisableOnlineModeResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class DisableOnlineModeCommand(ReturnAddressHeader<DisableOnlineModeResult> header) : Command<ReturnAddressHeader<DisableOnlineModeResult>>(header);
