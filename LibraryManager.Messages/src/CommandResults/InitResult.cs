/*
 * Derives from Message rather than Event; a memberless reply with no status.
 */
using MessageBus;

namespace LibraryManager.Messages.CommandResults;

public sealed class InitResult : Message;
