/*
 * Removes all breakpoints in a one-step saga that sends RemoveAllBreakpointsCommand over the
 * message bus and maps the reply onto the saga. Completion and failure both end with an already
 * completed task, so callers get no outcome from this orchestrator.
 */
using AgentModel.Contract;
using MessageBus;
using System;
using System.Threading.Tasks;
using AgentModel.Implementations.Saga;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;

namespace Application.RemoveBreakpointsSaga;

internal sealed class RemoveAllBreakpointsService : Orchestrator
{
    private readonly MessageBus.IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public RemoveAllBreakpointsService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        MessageBus.IMessageBus messageBus, IReturnAddress returnAddress)
        : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _returnAddress = returnAddress;

        AddPivotingStep(nameof(Remove), Remove, null);
    }

    private Task Remove()
    {
        // Handle routes a successful result to ContinueSaga and a failed one to SagaFailure.
        return _messageBus.Send(
                new RemoveAllBreakpointsCommand(_returnAddress.CreateHeader<RemoveAllBreakpointsResult>(_returnAddress
                    .CreateSingleMessageChannel<RemoveAllBreakpointsResult>(r =>
                        r.Handle(ContinueSaga, SagaFailure)))));
    }

    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask;
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask;
    }
}
