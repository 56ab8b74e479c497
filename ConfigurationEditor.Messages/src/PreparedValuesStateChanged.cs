/*
 * Published when a device (CorrelationId) gets or loses parameter values prepared for writing.
 */
using MessageBus;

namespace ConfigurationEditor.Messages;

public sealed class PreparedValuesStateChanged : Event
{
    public Guid CorrelationId { get; init; }

    public PreparedValuesState State { get; init; }
}
