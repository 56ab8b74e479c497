/*
 * Mirrors the init command, but the header's type argument binds the reply to ResetResult.
 */
using LibraryManager.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace LibraryManager.Messages.Commands;

public class ResetCommand(ReturnAddressHeader<ResetResult> header) : Command<ReturnAddressHeader<ResetResult>>(header);
