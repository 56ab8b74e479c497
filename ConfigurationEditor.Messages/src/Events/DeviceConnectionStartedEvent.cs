/*
 * Published when connecting to the device (CorrelationId) begins.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Events;

public sealed class DeviceConnectionStartedEvent : Event
{
    public Guid CorrelationId { get; init; }
}
