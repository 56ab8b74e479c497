/*
 * Disconnects the device and then brings the user interface and online mode in line with the
 * disconnected state. Disconnect sends the disconnect command with a single-message reply channel.
 * Success triggers concurrent follow-ups, while failure only forwards the exception to the error
 * agent and leaves the views untouched.
 */
using AgentModel.Contract;
using MessageBus;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Commands;
using Application.Properties;

namespace Application
{
    internal sealed class DisconnectDeviceService : IDisconnectDeviceService
    {
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly IAgent _projectTreePresenter;
        private readonly IAgent<Exception> _errorAgent;

        public DisconnectDeviceService(
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            [InjectAgent(InjectingAgentType.ProjectTreePresenter)] IAgent projectTreePresenter,
            IAgent<Exception> errorAgent)
        {
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _projectTreePresenter = projectTreePresenter;
            _errorAgent = errorAgent;
        }

        /// <summary>
        /// On success, three tasks run together through Task.WhenAll. The first disables online
        /// mode when isOnlineModeEnabled is true. The second tells sender to show the device as not
        /// connected, with the device-not-defined text and UpdateConnectionView false. The third
        /// sets the project tree's connection status to NotConnected.
        /// </summary>
        public Task Disconnect(
            bool isOnlineModeEnabled,
            IAgent sender)
        {
            // The online-mode disable reports back to sender with DisableOnlineMode only when it
            // succeeds; a failed disable sends nothing further. When isOnlineModeEnabled is false,
            // a completed task takes that branch's slot in WhenAll.
            return _messageBus.Send(
                new DisconnectDeviceCommand(
                    _returnAddress.CreateSingleMessageChannel<DisconnectDeviceResult>(r =>
                        r.Handle(
                            () => 
                                Task.WhenAll(
                                    isOnlineModeEnabled 
                                        ? _messageBus.Send(new DisableOnlineModeCommand(
                                            _returnAddress.CreateHeader<DisableOnlineModeResult>(
                                                _returnAddress.CreateSingleMessageChannel<DisableOnlineModeResult>
                                                (result => result.Handle(
                                                    () => sender.Send(new Messages.MainPresenter.DisableOnlineMode()),
                                                    () => Task.CompletedTask)))))
                                        : Task.CompletedTask,
                                    
                                    sender.Send(
                                        new Messages.MainPresenter.UpdateDeviceViewModel(
                                            ConnectionStatus.NotConnected,
                                            Resources.DeviceIdentification_DeviceNotDefined,
                                            isApplicationOnDeviceRunning: false)),
                                    
                                    _projectTreePresenter.Send(
                                        new Messages.ProjectTree.UpdateDeviceConnectionStatus(
                                            ConnectionStatus.NotConnected))
                                ),
                            ex => _errorAgent.Send(ex)))));
        }
    }
}
