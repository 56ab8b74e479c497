/*
 * WriteWithSettingCheck may first ask the user for settings; Write goes straight to the device.
 */
namespace DeviceCommunication
{
    internal interface IWriteProjectToDeviceService
    {
        internal Task WriteWithSettingCheck(WriteProjectToDeviceService.WriteFiles command);
        internal Task Write(WriteProjectToDeviceService.WriteFiles command);
    }
}
