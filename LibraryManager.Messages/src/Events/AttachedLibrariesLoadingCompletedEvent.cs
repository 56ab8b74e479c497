/*
 * Memberless sealed Event subtype: its arrival is the only information, no payload.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class AttachedLibrariesLoadingCompletedEvent : Event;
