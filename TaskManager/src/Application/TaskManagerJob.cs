/*
 * Base of the plug-in's sagas (an Orchestrator of 016 run as an IJob): Run starts the steps and
 * ends when the saga does, with success when it completed and the reason of the failure when it
 * failed, was rejected or compensated. A step fails the saga with Fail, which keeps the reason.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;

namespace TaskManager.Application;

public abstract class TaskManagerJob(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    : Orchestrator(errorHandler, logAgent), IJob
{
    private readonly TaskCompletionSource<Result<Unit>> _outcome = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Exception _failure = new InvalidOperationException();

    public async Task<Result<Unit>> Run()
    {
        await Start();
        return await _outcome.Task;
    }

    /// <summary>
    /// Fails the saga (its compensations run) with this reason.
    /// </summary>
    protected Task Fail(Exception reason)
    {
        _failure = reason;
        return SagaFailure(reason.Message);
    }

    /// <summary>
    /// Undoes the steps done so far (compensable ones) with this reason.
    /// </summary>
    protected Task Compensate(Exception reason)
    {
        _failure = reason;
        return CompensateSaga();
    }

    protected override Task OnSagaCompleted()
    {
        _outcome.TrySetResult(Prelude.Ok());
        return Task.CompletedTask;
    }

    protected override Task OnSagaFailed()
    {
        _outcome.TrySetResult(_failure);
        return Task.CompletedTask;
    }

    protected override Task OnSagaRejected() => OnSagaFailed();
}
