/*
 * Asks the online-mode context to drop its project mirror and session state; the reply is the online-mode ResetResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class ResetCommand(ReturnAddressHeader<ResetResult> header) : Command<ReturnAddressHeader<ResetResult>>(header);
