/*
 * Published when the user asks to add a found device to the project: the device's factory name
 * and the URN of the editor that adds it.
 */
using MessageBus;
using UniformResourceName;

namespace ConfigurationEditor.Messages.Events;

public sealed class AddDeviceRequestCreatedEvent : Event
{
    public string DeviceName { get; init; } = string.Empty;

    public Urn DeviceEditorUrn { get; init; }
}
