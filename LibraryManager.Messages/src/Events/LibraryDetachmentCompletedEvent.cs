/*
 * Memberless sealed Event; detachment success is signalled purely by its type.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class LibraryDetachmentCompletedEvent : Event;
