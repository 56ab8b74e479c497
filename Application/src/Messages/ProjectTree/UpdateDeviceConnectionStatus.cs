/*
 * Tells the project tree that the device connection status changed, carrying the new status.
 */
namespace Application.Messages.ProjectTree
{
    public sealed class UpdateDeviceConnectionStatus
    {
        public UpdateDeviceConnectionStatus(ConnectionStatus connectionStatus)
            => this.ConnectionStatus = connectionStatus;

        public ConnectionStatus ConnectionStatus { get; }
    }
}
