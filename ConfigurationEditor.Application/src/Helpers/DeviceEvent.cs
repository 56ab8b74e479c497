/*
 * Events the coordinator raises to the device controller. The controller acts only on online,
 * offline, connection error, finished config load and the two IP-address changes, and it forwards
 * every event.
 */
namespace ConfigurationEditor.Application.Helpers
{
    /// <summary>
    /// События устройства, на которые подписан контроллер устройства
    /// </summary>
    public enum DeviceEvent
    {
        OnLine,
        OffLine,
        ConnectionError,
        ReadStarted,
        ReadFinished,
        ReadCancelled,
        WriteStarted,
        WriteFinished,
        WriteCancelled,
        IpAddressChangedAfterWrite,
        PollingStarted,
        PollingFinished,
        ConfigLoadStarted,
        ConfigLoadFinished,
        ConfigLoadFailed,
        RebootStarted,
        IpAddressChangedDuringReboot,
        RebootFinished
    }
}
