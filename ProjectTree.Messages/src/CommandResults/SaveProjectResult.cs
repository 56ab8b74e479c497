/*
 * Memberless reply to SaveProjectCommand; its arrival alone tells the sender the save is over.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class SaveProjectResult : Message;
