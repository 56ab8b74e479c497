/*
 * Message carrying a complete DeviceSetting, sent just before the retried write.
 */
namespace DeviceCommunication.Messages
{
    internal sealed class UpdateDeviceSetting
    {
        internal DeviceSetting Setting { get; }

        internal UpdateDeviceSetting(DeviceSetting setting)
        {
            Setting = setting;
        }
    }
}
