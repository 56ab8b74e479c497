/*
 * Memberless sealed Event; receivers get neither the library nor the failure reason.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class LibraryDetachmentFailedEvent : Event;
