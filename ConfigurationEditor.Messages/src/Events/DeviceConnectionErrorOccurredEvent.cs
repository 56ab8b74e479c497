/*
 * Published when connecting to the device (CorrelationId) fails, with the error text.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Events;

public sealed class DeviceConnectionErrorOccurredEvent : Event
{
    public Guid CorrelationId { get; init; }

    public string ErrorMessage { get; init; } = string.Empty;
}
