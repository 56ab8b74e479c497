/*
 * Memberless sealed Event carrying no library identity or error details to handlers.
 */
using MessageBus;

namespace LibraryManager.Messages.Events;

public sealed class LibraryAttachmentFailedEvent : Event;
