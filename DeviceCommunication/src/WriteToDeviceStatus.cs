/*
 * Ok means the write completed; ToBeContinued means it waits for user settings.
 */
namespace DeviceCommunication
{
    internal enum WriteToDeviceStatus
    {
        Ok,
        ToBeContinued
    }
}
