/*
 * Published when breakpoints were enabled or disabled in a plug-in; it carries no data.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class BreakpointsStateChangedEvent : Event;
