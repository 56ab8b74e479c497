/*
 * Asks ProjectTree to drop the open project; the header pins the reply to ProjectTree's own
 * ResetResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class ResetCommand(ReturnAddressHeader<ResetResult> header) : Command<ReturnAddressHeader<ResetResult>>(header);
