/*
 * Published when no prepared variable value is left to write; it carries no data.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class AllPreparedValuesWrittenEvent : Event;
