/*
 * Published when the project has entered online mode; it carries no data.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class OnlineModeEnabledEvent : Event;
