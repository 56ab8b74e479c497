/*
 * Lists the states of a connection to one device, each pinned to an explicit integer value
 * starting at zero.
 */
namespace ConfigurationEditor.Application.Domain
{
    /// <summary>
    /// Состояние подключения к устройству
    /// </summary>
    public enum DeviceConnectionState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Error = 3,
        Rebooting = 4,
        SelectDevice = 5
    }
}
