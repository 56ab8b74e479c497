/*
 * Published when the device (CorrelationId) answers.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Events;

public sealed class DeviceIsOnlineEvent : Event
{
    public Guid CorrelationId { get; init; }
}
