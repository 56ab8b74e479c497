/*
 * Raised by a plug-in when the user starts breaking the device connection; it carries no data.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class BreakConnectionStartedEvent : Event;
