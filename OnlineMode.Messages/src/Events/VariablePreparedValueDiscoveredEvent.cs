/*
 * Published when a variable got a prepared value waiting to be written; it carries no data.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class VariablePreparedValueDiscoveredEvent : Event;
