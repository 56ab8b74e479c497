/*
 * Published when the device (CorrelationId) stops answering.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Events;

public sealed class DeviceIsOfflineEvent : Event
{
    public Guid CorrelationId { get; init; }
}
