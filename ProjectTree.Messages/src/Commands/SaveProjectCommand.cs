/*
 * Asks ProjectTree to save the open project; the header pins the reply to SaveProjectResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class SaveProjectCommand(ReturnAddressHeader<SaveProjectResult> header) : Command<ReturnAddressHeader<SaveProjectResult>>(header);
