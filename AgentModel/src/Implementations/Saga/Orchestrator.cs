/*
 * Runs an ordered list of registered steps as an agent whose progress is driven entirely by
 * messages it sends to itself. Start resets the position and queues the first advance. Each
 * advance pushes the undo action of the step that just finished onto a stack and then runs the
 * next step. That step's own code must then call ContinueSaga, CompensateSaga, RejectSaga,
 * SagaFailure or CriticalCompensationFailure to move on. Those calls go through the current
 * ISagaState, which normally turns them into messages and in test mode writes Status and per-step
 * results directly. Every ending handler sets Status, logs with SagaId, runs an overridable hook
 * and calls TryComplete.
 */
using FunctionalProgramming;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using AgentModel.Contract;

using AgentModel.Properties;


namespace AgentModel.Implementations.Saga;


/// <summary>
/// Status decides which transitions are accepted. Each handler checks it first and logs an
/// invalid-transition message when a command arrives in the wrong state.
/// </summary>
public abstract class Orchestrator : BaseReplyAgent, IOrchestrator
{
    /// <summary>
    /// Queued by Start. Its handler resets the position and queues the first NextStepCommand.
    /// </summary>
    private sealed class StartCommand;

    internal sealed class NextStepCommand;

    /// <summary>
    /// Reason is None when SagaFailure is called without text, and the handlers then log no ":
    /// reason" suffix.
    /// </summary>
    private sealed class SagaFailed(Option<string> reason)
    {
        public Option<string> Reason { get; } = reason;
    }

    private sealed class CompleteCommand;

    internal sealed class CompensateCommand;

    internal sealed class CompensationFailed(Option<string> reason)
    {
        public Option<string> Reason { get; } = reason;
    }

    internal sealed class RejectCommand(string reason)
    {
        internal string Reason { get; } = reason;
    }

    /// <summary>
    /// Switches the agent into test mode with a starting Status and the table that SagaTestState
    /// writes per-step results into.
    /// </summary>
    internal sealed class TestOn(SagaStatus status, StepStatus stepStatus)
    {
        internal SagaStatus Status { get; } = status;
        internal StepStatus StepStatus { get; } = stepStatus;
    }

    internal sealed class TestOff;

    /// <summary>
    /// Test-only: sets _currentStepIndex directly so SagaTestState acts on the step a test chooses.
    /// </summary>
    internal sealed class SetCurrentStep(int currentStepIndex)
    {
        internal int CurrentStepIndex { get; } = currentStepIndex;
    }

    /// <summary>
    /// Test-only ask; the answer is the step's index, or -1 when no name matches.
    /// </summary>
    internal sealed class FindStepIndex(string stepName)
    {
        internal string StepName { get; } = stepName;
    }

    /// <summary>
    /// Test-only: rebuilds the compensation stack as if every step up to and including this one had
    /// finished.
    /// </summary>
    internal sealed class PrepareCompensationForStep(string stepName)
    {
        public string StepName { get; } = stepName;
    }


    /// <summary>
    /// Receives every exception from a step, a compensation or a hook; these are caught and
    /// forwarded rather than rethrown.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    /// <summary>
    /// -1 before the first step. NextStepCommand increments it before running, so it points at the
    /// running step and reaches Steps.Count once all steps have run.
    /// </summary>
    private int _currentStepIndex = -1;
    /// <summary>
    /// Undo actions of finished steps that have a Compensate; popping takes the newest first,
    /// giving reverse order.
    /// </summary>
    private readonly Stack<Compensation> _compensations = new();
    /// <summary>
    /// The compensation popped most recently. CompensationFailed reads it to name the failing step
    /// and fails if none was ever popped.
    /// </summary>
    private Option<Compensation> _currentCompensation;

    /// <summary>
    /// Target of the public transition methods; TestOn swaps it for a SagaTestState.
    /// </summary>
    private ISagaState _state;
    /// <summary>
    /// Kept apart so TestOff can restore normal routing.
    /// </summary>
    private readonly SagaState _sagaState;

    /// <summary>
    /// Normal routing: each transition becomes a message to the agent, so a step calling
    /// ContinueSaga inside Execute does not run the next step inline; the matching handler runs
    /// when that message is processed.
    /// </summary>
    private sealed class SagaState(IAgent orchestrator) : ISagaState
    {
        public Task ContinueSaga() =>
            orchestrator.Send(new NextStepCommand());

        public Task CompensateSaga() =>
            orchestrator.Send(new CompensateCommand());

        public Task RejectSaga(string reason) =>
            orchestrator.Send(new RejectCommand(reason));

        public Task CriticalCompensationFailure(Option<string> reason) =>
            orchestrator.Send(new CompensationFailed(reason));

        public Task SagaFailure(Option<string> reason) =>
            orchestrator.Send(new SagaFailed(reason));

        public Task CompleteSaga() =>
            orchestrator.Send(new CompleteCommand());
    }

    /// <summary>
    /// Test routing: no messages are sent. Status and the current step's entry in stepStatus are
    /// set at once, using _currentStepIndex, which must point at a valid step (set through
    /// SetCurrentStep).
    /// </summary>
    private sealed class SagaTestState(Orchestrator orchestrator, StepStatus stepStatus) : ISagaState
    {
        public Task ContinueSaga()
        {
            // With three steps, index 2 is the last and gives Completed; index 0 or 1 gives
            // Running.
            orchestrator.Status = orchestrator._currentStepIndex >= orchestrator.Steps.Count - 1 ? SagaStatus.Completed : SagaStatus.Running;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Completed;
            return Task.CompletedTask;
        }

        public Task CompensateSaga()
        {
            // Mirrors the real handler: an empty stack means nothing is left to undo.
            orchestrator.Status = orchestrator._compensations is { Count: 0 } ? SagaStatus.CompensationCompleted : SagaStatus.Compensating;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Failed;
            return Task.CompletedTask;
        }

        public Task RejectSaga(string _)
        {
            orchestrator.Status = SagaStatus.Rejected;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Completed;
            return Task.CompletedTask;
        }

        public Task CriticalCompensationFailure(Option<string> _)
        {
            orchestrator.Status = SagaStatus.CompensationFailed;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Failed;
            return Task.CompletedTask;
        }

        public Task SagaFailure(Option<string> _)
        {
            // Same order of checks as Handle(SagaFailed): already compensating comes first, then
            // an all-read-only prefix counts as nothing changed, else Failed.
            orchestrator.Status = orchestrator.Status == SagaStatus.Compensating ? SagaStatus.CompensationFailed : orchestrator.IsSagaInConsistentState() ? SagaStatus.CompensationCompleted : SagaStatus.Failed;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Failed;
            return Task.CompletedTask;
        }

        public Task CompleteSaga()
        {
            orchestrator.Status = SagaStatus.Completed;
            stepStatus[orchestrator.Steps[orchestrator._currentStepIndex].Name] = StepStatuses.Completed;
            return Task.CompletedTask;
        }
    }


    /// <summary>
    /// Runs after CompleteCommand and, by default, after a rejection.
    /// </summary>
    protected internal abstract Task OnSagaCompleted();

    /// <summary>
    /// Also the default target of OnSagaCompensated and OnCompensationFailed, so overriding it
    /// covers every failure ending unless those are overridden too.
    /// </summary>
    protected internal abstract Task OnSagaFailed();


    /// <summary>
    /// First 8 hex digits of a new GUID; it appears in every log line to tell runs apart.
    /// </summary>
    public string SagaId { get; }

    internal List<SagaStep> Steps { get; }

    /// <summary>
    /// Read by TryComplete, so it must be set in the initializer before the saga reaches an ending.
    /// </summary>
    internal SagaOptions Options { get; init; }

    internal SagaStatus Status { get; private set; } = SagaStatus.Idle;

    /// <summary>
    /// Disposables for the handlers added by TestOn; TestOff disposes them to remove those
    /// handlers.
    /// </summary>
    private FList<IDisposable> _testRegistration = FList.Empty;

    /// <summary>
    /// Restarted by Start; its elapsed time appears in each step's log and in the completion
    /// message.
    /// </summary>
    private Stopwatch _stopwatch = new();


    protected Orchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        Steps = [];
        _sagaState = new(this);
        _state = _sagaState;
        // The "N" format gives 32 hex digits without hyphens, and the slice keeps the first 8.
        SagaId = Guid.NewGuid().ToString("N")[..8];

        // Only the production commands and TestOn are registered for the agent's lifetime; the
        // test-only handlers exist only while test mode is on.
        RegisterHandler<StartCommand>(Handle);
        RegisterHandler<NextStepCommand>(Handle);
        RegisterHandler<CompensateCommand>(Handle);
        RegisterHandler<CompensationFailed>(Handle);
        RegisterHandler<RejectCommand>(Handle);
        RegisterHandler<SagaFailed>(Handle);
        RegisterHandler<CompleteCommand>(Handle);
        RegisterHandler<TestOn>(Handle);
    }

    /// <summary>
    /// Case-insensitive, the same rule EnforceStepNameUniquenessInvariant uses; List.FindIndex
    /// returns -1 when no name matches.
    /// </summary>
    private int Handle(FindStepIndex c) =>
        Steps.FindIndex(item => string.Equals(item.Name, c.StepName, StringComparison.InvariantCultureIgnoreCase));

    private void Handle(TestOff _)
    {
        _state = _sagaState;

        // Disposing the registrations removes the test-only handlers, including this TestOff
        // handler itself.
        _testRegistration.ForEach(item =>
        {
            item.Dispose();
        });
    }

    private void Handle(TestOn c)
    {
        // Status is overwritten with the given value so a test can begin from any state without
        // replaying steps.
        _state = new SagaTestState( this, c.StepStatus);
        Status = c.Status;
        // Each registration returns a disposable, and all four are kept for TestOff.
        _testRegistration = FList.Empty
            .Add(this.RegisterAskHandler<FindStepIndex, int>(Handle))
            .AddFirst(this.RegisterHandler<SetCurrentStep>(Handle))
            .AddFirst(this.RegisterHandler<PrepareCompensationForStep>(Handle))
            .AddFirst(this.RegisterHandler<TestOff>(Handle));
    }

    private void Handle(SetCurrentStep c) =>
        _currentStepIndex = c.CurrentStepIndex;

    /// <summary>
    /// Walks Steps from the start and stops after the named step; a name with no match pushes every
    /// compensation. With steps A (with undo), B (without) and C (with), the name "b" pushes only
    /// A, so the next CompensateSaga undoes A.
    /// </summary>
    private Task Handle(PrepareCompensationForStep c)
    {
        // Clearing first makes repeated calls replace the stack rather than add to it.
        _compensations.Clear();

        foreach (var step in Steps)
        {
            step.Compensate.Tap(func =>
            {
                _compensations.Push(new(step.Name, func!));
            });

            if (string.Equals(step.Name, c.StepName, StringComparison.InvariantCultureIgnoreCase))
                break;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Always goes through the mailbox and never through _state, so it behaves the same in test
    /// mode.
    /// </summary>
    public Task Start() =>
        Self.Send(new StartCommand());

    /// <summary>
    /// Step code calls these methods to report its outcome, and _state decides whether each becomes
    /// a message or a direct state write.
    /// </summary>
    public Task ContinueSaga() =>
        _state.ContinueSaga();

    protected internal Task CompensateSaga() =>
        _state.CompensateSaga();

    protected internal Task RejectSaga(string reason) =>
        _state.RejectSaga(reason);

    /// <summary>
    /// The overloads without a reason pass None, so the log carries no reason suffix.
    /// </summary>
    protected internal Task CriticalCompensationFailure(string reason) =>
        _state.CriticalCompensationFailure(reason);

    protected internal Task CriticalCompensationFailure() =>
        _state.CriticalCompensationFailure(Prelude.None);

    protected internal Task SagaFailure(string reason) =>
        _state.SagaFailure(reason);

    protected internal Task SagaFailure() =>
        _state.SagaFailure(Prelude.None);

    private Task CompleteSaga() =>
        _state.CompleteSaga();

    private async Task Handle(StartCommand c)
    {
        // -1 makes the increment in NextStepCommand land on step 0, with no earlier step whose
        // compensation could be pushed.
        _currentStepIndex = -1;
        Status = SagaStatus.Running;
        _stopwatch = Stopwatch.StartNew();

        await _logAgent.Send(new LogMessage("Begin saga \"{Name}\". SagaId: {SagaId}.", Name, SagaId));

        await Self.Send(new NextStepCommand());
    }

    /// <summary>
    /// Advancing is allowed only while Running. Otherwise an InvalidOperationException reaches
    /// MatchError, which reports a critical compensation failure when compensating and a saga
    /// failure in any other state.
    /// </summary>
    private Task Handle(NextStepCommand c) =>
        Prelude.Some()
            .Where(_ => Status == SagaStatus.Running)
            .Match<Result<Unit>>(Prelude.Ok,
                () => Prelude.Failure(new InvalidOperationException(Resources.SagaNextStepImpossible)))
            .Tap(_ =>
            {
                // Stacks the undo action of the step that just finished before moving past it. At
                // -1 there is no finished step, and ElementAtOrDefault returns the default instead
                // of throwing.
                Prelude.Some(Steps.ElementAtOrDefault(_currentStepIndex))
                    .Where(step => !step.IsEmpty())
                    .Tap(step => step.Compensate.Tap(func => _compensations.Push(new(step.Name, func))));
            })
            .Tap(_ => _currentStepIndex++)
            .Tap(async _ =>
            {
                // Past the last step the saga completes; otherwise the step is logged with its
                // elapsed time and executed. If it throws, the exception goes to the error
                // handler, then compensation starts when any undo is stacked, else a failure is
                // reported. If A and B are both compensable and B throws, A's undo is already
                // stacked.
                await Prelude.Some()
                    .Where(_ => _currentStepIndex >= Steps.Count)
                    .Match(_ => CompleteSaga(),
                        () => Prelude.Some(Steps[_currentStepIndex])
                            .Tap(step => _logAgent.Send(new LogMessage("Run saga step \"{StepName}\" at {Elapsed} ms from start. SagaId: {SagaId}.", step.Name, _stopwatch.ElapsedMilliseconds, SagaId)))
                            .Tap(step => Prelude.TryCatch(step.Execute).OnFailure(_errorHandler.Send)
                                .MatchError(_ =>
                                    _compensations.Any() ? CompensateSaga() : SagaFailure()
                                )
                            ));
            })
            .MatchError(ex =>
                    Status == SagaStatus.Compensating
                        ? CriticalCompensationFailure(ex.Message)
                        : SagaFailure(ex.Message)
            );

    /// <summary>
    /// Out of state, the command is only logged. The first one, while Running, switches to
    /// Compensating if the stack holds anything. With an empty stack it fails when a pivot lies
    /// before the current step and otherwise goes straight to finishing. Each command then pops and
    /// runs one compensation, whose own code must call CompensateSaga to pop the next. An empty
    /// stack ends with CompensationCompleted, OnSagaCompensated and TryComplete.
    /// </summary>
    private Task Handle(CompensateCommand _) =>
        Prelude.Some()
            .Where(_ => Status is SagaStatus.Running or SagaStatus.Compensating)
            .IfNone(() => _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.Compensating, SagaId)))
            .Tap(_ => Prelude.Some()
                .Where(_ => Status != SagaStatus.Compensating)
                .Match<Task<Result<Unit>>>(
                    _ => Prelude.Some()
                        .Where(_ => _compensations.Any())
                        .Tap(_ => Status = SagaStatus.Compensating)
                        .Tap(_ => _logAgent.Send(new LogMessage("Run compensation of saga. SagaId: {SagaId}.", SagaId)))
                        .Match(
                            _ => Prelude.Ok(Unit.Default),
                            () => Prelude.Some()
                                .Where(_ => Steps.Take(_currentStepIndex).Any(step => step.IsPivot))
                                .Match<Result<Unit>>(_ => Prelude.Failure(new InvalidOperationException(Resources.StartSagaCompensationImpossible)),
                                       () => Prelude.Ok(Unit.Default)
                                )
                        ),
                    () => Prelude.Ok(Unit.Default).AsTask()
                ).Map(_ => _compensations.TryPop(out var compensation) ? Prelude.Some(compensation) : Prelude.None)
                .Tap(compensation => _currentCompensation = compensation)
                .Tap(opt => opt.Match(
                    compensation => _logAgent.Send(new LogMessage("Compensate step \"{StepName}\". SagaId: {SagaId}.", compensation.StepName, SagaId))
                        .Then(() => Prelude.TryCatch(compensation.Func).OnFailure(_errorHandler.Send)
                            .MatchError(_ => CriticalCompensationFailure())),

                    () => Task.CompletedTask.Then(() => Status = SagaStatus.CompensationCompleted)
                        .Then(() => _logAgent.Send(new LogMessage("Compensation of saga completed. SagaId: {SagaId}.", SagaId)))
                        .Then(() => Prelude.TryCatch(OnSagaCompensated)
                            .Finally(TryComplete)
                            .MatchError(_errorHandler.Send))
                ))
                .MatchError(ex => Status == SagaStatus.Compensating
                    ? CriticalCompensationFailure(ex.Message)
                    : SagaFailure(ex.Message)))
            .Ignore();

    /// <summary>
    /// Accepted only while Compensating and only after a compensation was popped: it marks
    /// CompensationFailed, logs that step and runs OnCompensationFailed. Otherwise the transition
    /// is logged as invalid. Both paths end in TryComplete. The reason "timeout" yields
    /// "Compensation failed: timeout."
    /// </summary>
    private Task Handle(CompensationFailed c) =>
        Status == SagaStatus.Compensating
            ? _currentCompensation.Match<Result<Compensation>>(
                    Prelude.Ok,
                    () => Prelude.Failure(new InvalidOperationException(Resources.CurrentCompensationNotDefined))
                ).Bind(compensation => Prelude.Some()
                    .Tap(_ => Status = SagaStatus.CompensationFailed)
                    .Bind(_ => c.Reason
                        .Map(s => $": {s}")
                        .OrElse(string.Empty)
                    )
                    .Tap(reason => _logAgent.Send(new LogMessage("❌ CRITICAL ERROR: Compensation failed{Reason}. Step: {StepName}, SagaId: {SagaId}.", reason, compensation.StepName, SagaId)))
                    .Then(() => Prelude.TryCatch(() => OnCompensationFailed(compensation.StepName)))
                )
                .Finally(TryComplete)
                .MatchError(_errorHandler.Send)
            : _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.CompensationFailed, SagaId))
                .Then(TryComplete);

    /// <summary>
    /// Running: ends as Rejected through OnSagaRejected, with nothing undone. Compensating:
    /// escalates to a critical compensation failure carrying the rejection reason. Any other state:
    /// logs and stops.
    /// </summary>
    private Task Handle(RejectCommand c) =>
        Status switch
        {
            SagaStatus.Running => Prelude.Ok(Unit.Default)
                .Tap(_ => Status = SagaStatus.Rejected)
                .Tap(async _ => await _logAgent.Send(new LogMessage("Saga rejected: {Reason}. SagaId: {SagaId}.", c.Reason, SagaId)))
                .Bind(_ => Prelude.TryCatch(OnSagaRejected))
                .Finally(TryComplete)
                .MatchError(_errorHandler.Send),
            SagaStatus.Compensating => _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.Rejected, SagaId))
                .Then(() => CriticalCompensationFailure(c.Reason)),
            _ => _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.Rejected, SagaId))
                .Then(TryComplete),
        };

    /// <summary>
    /// While Running, a failure is softened when every step before the current one is read-only:
    /// nothing changed, so the saga ends as CompensationCompleted through OnSagaCompensated, and
    /// otherwise as Failed through OnSagaFailed. While Compensating it escalates to
    /// CriticalCompensationFailure and keeps the reason if there is one.
    /// </summary>
    private Task Handle(SagaFailed c) =>
        Status switch
        {
            SagaStatus.Running => Prelude.Some()
                .Where(_ => IsSagaInConsistentState())
                .Match(
                    _ => Prelude.Some()
                        .Tap(_ => Status = SagaStatus.CompensationCompleted)
                        .Bind(_ => c.Reason
                            .Map(s => $": {s}")
                            .OrElse(string.Empty))
                        .Tap(async reason => await _logAgent.Send(new LogMessage("⚠\uFE0F Saga aborted{Reason}. Step: {StepName}, SagaId: {SagaId}. No changes were applied.", reason, Steps[_currentStepIndex].Name, SagaId)))
                        .Tap(async _ => await Prelude.TryCatch(OnSagaCompensated)
                            .Finally(TryComplete)
                            .MatchError(_errorHandler.Send)),
                    () => Prelude.Some()
                        .Tap(_ => Status = SagaStatus.Failed)
                        .Bind(_ => c.Reason
                            .Map(s => $": {s}")
                            .OrElse(string.Empty))
                        .Tap(async reason => await _logAgent.Send(new LogMessage("❌ CRITICAL ERROR: Saga failed{Reason}. Step: {StepName}, SagaId: {SagaId}.", reason, Steps[_currentStepIndex].Name, SagaId)))
                        .Tap(async _ => await Prelude.TryCatch(OnSagaFailed)
                            .Finally(TryComplete)
                            .MatchError(_errorHandler.Send))
                ),
            SagaStatus.Compensating => _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.Failed, SagaId))
                .Then(() => c.Reason.Match<Task>(CriticalCompensationFailure, CriticalCompensationFailure)),
            _ => _logAgent.Send(new LogMessage(Resources.InvalidSagaTransition + " SagaId: {SagaId}.", Status, SagaStatus.Failed, SagaId))
                .Then(TryComplete)
        };

    /// <summary>
    /// Take(_currentStepIndex) covers only the steps before the current one. At index 2 with steps
    /// 0 and 1 read-only the result is true; index 0 or -1 takes nothing, so All returns true.
    /// </summary>
    internal bool IsSagaInConsistentState() =>
        Steps.Take(_currentStepIndex).All(step => step.IsReadOnly);

    /// <summary>
    /// The elapsed time is formatted as hours, minutes, seconds and milliseconds, for example
    /// 00:00:01.250.
    /// </summary>
    private Task Handle(CompleteCommand _) =>
        Task.CompletedTask.Then(() => Status = SagaStatus.Completed)
            .Then(() => _stopwatch.Elapsed)
            .Then(elapsed => _logAgent.Send(new LogMessage("Saga completed. SagaId: {SagaId}. Elapsed: {Elapsed}.", SagaId, elapsed.ToString(@"hh\:mm\:ss\.fff"))))
            .Then(() => Prelude.TryCatch(OnSagaCompleted)
                .Finally(TryComplete)
                .MatchError(_errorHandler.Send));

    /// <summary>
    /// By default a finished undo is treated as a failure and a rejection as a completion.
    /// </summary>
    protected internal virtual Task OnSagaCompensated() =>
        OnSagaFailed();

    protected internal virtual Task OnCompensationFailed(string stepName) =>
        OnSagaFailed();

    protected internal virtual Task OnSagaRejected() =>
        OnSagaCompleted();

    /// <summary>
    /// Runs only when Options.EnableCompletionHandler is set, after the agent's stop completes.
    /// </summary>
    protected internal virtual Task OnCompleted() =>
        Task.CompletedTask;

    /// <summary>
    /// Compensable, non-compensable and pivot steps must all come before the first pivot or
    /// repeatable step; adding one later throws InvalidOperationException. A duplicate name throws
    /// ArgumentException.
    /// </summary>
    protected void AddCompensableStep(string stepName, Func<Task> execute, Func<Task> compensate)
    {
        EnforceStepNameUniquenessInvariant(stepName);

        if (Steps.Any(step => step.IsPivot || step.IsRepeatable))
            throw new InvalidOperationException(Resources.InvalidRegistrationSteps);

        Steps.Add(new()
        {
            Name = stepName,
            Execute = execute,
            Compensate = compensate
        });
    }

    /// <summary>
    /// Without a Compensate nothing is stacked for this step, so a later failure cannot undo it.
    /// </summary>
    protected void AddNonCompensableStep(string stepName, Func<Task> execute)
    {
        EnforceStepNameUniquenessInvariant(stepName);

        if (Steps.Any(step => step.IsPivot || step.IsRepeatable))
            throw new InvalidOperationException(Resources.InvalidRegistrationSteps);

        Steps.Add(new()
        {
            Name = stepName,
            Execute = execute
        });
    }

    /// <summary>
    /// Once a pivot lies before the current step, a compensation that starts with an empty stack
    /// fails instead of finishing. Its compensate argument is optional.
    /// </summary>
    protected void AddPivotingStep(string stepName, Func<Task> execute, Func<Task>? compensate = null)
    {
        EnforceStepNameUniquenessInvariant(stepName);

        if (Steps.Any(step => step.IsPivot || step.IsRepeatable))
            throw new InvalidOperationException(Resources.InvalidRegistrationSteps);

        Steps.Add(new()
        {
            Name = stepName,
            Execute = execute,
            Compensate = compensate,
            IsPivot = true
        });
    }

    /// <summary>
    /// Allowed at any position and carries no undo action.
    /// </summary>
    protected void AddRepeatableStep(string stepName, Func<Task> execute)
    {
        EnforceStepNameUniquenessInvariant(stepName);

        Steps.Add(new()
        {
            Name = stepName,
            Execute = execute,
            IsRepeatable = true
        });
    }

    /// <summary>
    /// IsSagaInConsistentState treats read-only steps as making no change, so a failure after only
    /// such steps ends as CompensationCompleted rather than Failed.
    /// </summary>
    protected void AddReadOnlyStep(string stepName, Func<Task> execute)
    {
        EnforceStepNameUniquenessInvariant(stepName);

        Steps.Add(new()
        {
            Name = stepName,
            Execute = execute,
            IsReadOnly = true
        });
    }

    /// <summary>
    /// Every ending handler calls this. With ManualTermination set the agent is left running.
    /// Otherwise Stop is called, and when enabled OnCompleted is scheduled on the stop's completion
    /// task, with its errors going to the error handler.
    /// </summary>
    private void TryComplete()
    {
        if (Options.ManualTermination) return;

        var stopWaiting = Stop();

        if (Options.EnableCompletionHandler)
        {
            stopWaiting.CompletionTask
                .ContinueWith(_ => Prelude.TryCatch(OnCompleted)
                .MatchError(_errorHandler.Send));
        }
    }

    private bool CanStartCompensation(int startIndex) =>
        Prelude.Some()
            .Where(_ => Steps.Take(startIndex + 1).Any(step => step.IsPivot))
            .Match(_ => true, () => false);

    /// <summary>
    /// The check ignores case, so "Pay" and "pay" clash.
    /// </summary>
    private void EnforceStepNameUniquenessInvariant(string stepName)
    {
        if (Steps.Any(item => string.Equals(item.Name, stepName, StringComparison.InvariantCultureIgnoreCase)))
            throw new ArgumentException(string.Format(Resources.StepNameAlreadyExists, stepName));
    }
}
