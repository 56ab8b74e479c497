/*
 * Published when the device reports forced variables; it carries no data.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class ForcedOnlineVariablesDiscoveredEvent : Event;
