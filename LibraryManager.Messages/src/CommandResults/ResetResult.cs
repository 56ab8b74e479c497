/*
 * Memberless Message subtype; receiving it is the whole answer to a reset.
 */
using MessageBus;

namespace LibraryManager.Messages.CommandResults;

public sealed class ResetResult : Message;
