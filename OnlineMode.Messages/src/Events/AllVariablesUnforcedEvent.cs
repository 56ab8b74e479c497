/*
 * Published when no forced variable is left; it carries no data.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class AllVariablesUnforcedEvent : Event;
