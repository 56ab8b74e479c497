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
    /// Polling is cancelled first, and Then sends the stop command to the process dispatcher only
    /// after that cancellation task.
    /// </summary>
    private Task Handle(StopDevicePollingCommand c) => _pollCancellation.Cancel()
        .Then(() => _processDispatcher.Send(c));

    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);
}
