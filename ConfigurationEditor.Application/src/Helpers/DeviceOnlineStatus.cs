/*
 * Online state of a device; NotDefined is the default, zero.
 */
namespace ConfigurationEditor.Application.Helpers
{
    /// <summary>
    /// Статус устройства в ОС
    /// </summary>
    public enum DeviceOnlineStatus
    {
        NotDefined,
        OnLine,
        OffLine,
        Error,
        Pause
    }
}
