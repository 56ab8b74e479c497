/*
 * The three polling states; Paused, as the first member, is the default value.
 */
namespace DeviceCommunication
{
    internal enum DevicePollingState
    {
        Paused,
        Started,
        Stopped
    }
}
