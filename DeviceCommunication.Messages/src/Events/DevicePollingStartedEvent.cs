/*
 * Published when polling of the device at that address has started.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Events;

public sealed class DevicePollingStartedEvent(string ipAddress) : Event
{
    public string IpAddress { get; } = ipAddress;
}
