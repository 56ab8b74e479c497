/*
 * Memberless reply to RollbackComponentChangesCommand; its arrival alone tells the sender the
 * rollback is over.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RollbackComponentChangesResult : Message;
