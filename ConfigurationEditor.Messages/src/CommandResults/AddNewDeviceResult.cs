/*
 * Reply to AddNewDeviceCommand: the new component's id and files, the device's factory name (null
 * for a component that is not a device), the URN of its editor, and IsFailure when the device data
 * could not be filled in.
 */
using System.Collections.Immutable;
using MessageBus;
using UniformResourceName;

namespace ConfigurationEditor.Messages.CommandResults;

public sealed class AddNewDeviceResult : Message
{
    public Guid CorrelationId { get; init; }

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;

    public string? FactoryName { get; init; }

    public Urn DeviceUrn { get; init; }

    public bool IsFailure { get; init; }
}
