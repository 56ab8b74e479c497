/*
 * Receives device-communication bus messages and passes unhandled exceptions to the error handler
 * agent.
 */
namespace DeviceCommunication;

using AgentModel.Contract;
using AgentModel.Implementations;
using DeviceCommunication.Messages.Commands;
using FunctionalProgramming;
using MessageBus;

internal sealed class MessageAdapter : MessageEndPoint
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent _processDispatcher;
    private readonly ICancellationAgent _pollCancellation;

    /// <summary>
    /// Every command of the context is forwarded to the process dispatcher as it is; only the stop
    /// command first cancels the polls running on the polling cancellation agent's tokens.
    /// </summary>
    public MessageAdapter(
        IAgent<Exception> errorHandler,
        [InjectAgent(InjectingAgentType.ProcessDispatcher)] IAgent processDispatcher,
        [InjectAgent(InjectingAgentType.PoolProcess)] ICancellationAgent pollCancellation)
    {
        _errorHandler = errorHandler;
        _processDispatcher = processDispatcher;
        _pollCancellation = pollCancellation;

        RegisterCommandHandler<StartDevicePollingCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<StopDevicePollingCommand>(Handle);
        RegisterCommandHandler<PauseDevicePollingCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<ResumeDevicePollingCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<WriteProjectToDeviceCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<OpenDeviceCommunicationSessionCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<CloseDeviceCommunicationSessionCommand>(c => _processDispatcher.Send(c));
        RegisterCommandHandler<DisconnectDeviceCommand>(c => _processDispatcher.Send(c));
    }

    /// <summary>
    /// Polling is cancelled first, and Then sends the stop command to the process dispatcher only
    /// after that cancellation task.
    /// </summary>
    private Task Handle(StopDevicePollingCommand c) => _pollCancellation.Cancel()
        .Then(() => _processDispatcher.Send(c));

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);
}
