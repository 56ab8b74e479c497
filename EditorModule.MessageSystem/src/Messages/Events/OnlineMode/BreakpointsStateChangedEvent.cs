/*
 * Raised by a plug-in when breakpoints were enabled or disabled; it carries no data.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class BreakpointsStateChangedEvent : Event;
