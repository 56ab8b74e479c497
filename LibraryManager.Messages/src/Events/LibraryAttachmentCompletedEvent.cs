/*
 * Memberless sealed Event; receivers cannot tell from it which library was attached.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class LibraryAttachmentCompletedEvent : Event;
