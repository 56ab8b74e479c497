/*
 * Memberless sealed Event subtype, so subscribers learn of failure without any cause.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class AttachedLibrariesLoadingFailedEvent : Event;
