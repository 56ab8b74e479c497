/*
 * A single entry point that handles a StartPolling message.
 */
using DeviceCommunication.Messages;

namespace DeviceCommunication
{
    internal interface IPollDeviceService
    {
        Task Handle(StartPolling c);
    }
}
