/*
 * Tells the main presenter the device's connection status and IP address, and whether the
 * application on the device is running. That running flag defaults to false when omitted.
 */
namespace Application.Messages.MainPresenter
{
    public sealed class UpdateDeviceViewModel
    {
        public string DeviceIpAddress { get; }
        public ConnectionStatus ConnectionStatus { get; }
        public bool IsApplicationOnDeviceRunning { get; }

        public UpdateDeviceViewModel(ConnectionStatus connectionStatus,
            string deviceIpAddress, bool isApplicationOnDeviceRunning = false)
        {
            ConnectionStatus = connectionStatus;
            DeviceIpAddress = deviceIpAddress;
            IsApplicationOnDeviceRunning = isApplicationOnDeviceRunning;
        }
    }
}
