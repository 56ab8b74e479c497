/*
 * Carries out one debugger command (step into, step over, step out or continue) as a saga of
 * chained steps. A Handle method registers the steps for its command and stores the reply to send
 * when the saga ends. The steps then run one after another: they read the session snapshot and,
 * for the step commands, the program file paths; they send the command to the language server;
 * they refresh the polled variables; they remove the plugin's debugger marker; and they clear the
 * debugging state in the session. The steps pass data to each other only through the Option
 * fields.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using MessageBus;
using OnlineMode.Application.Domain;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Application.Messages.ProjectRepository;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Application.UpdatePollingVariablesSaga;
using OnlineMode.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using static FunctionalProgramming.Prelude;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga;

/// <summary>
/// Stateful per command: the Option fields are filled while the saga runs, so each instance serves
/// a single command.
/// </summary>
internal sealed class ExecuteDebuggerCommandOrchestrator : Orchestrator
{
    private readonly IUpdatePollingVariablesOrchestratorFactory _updatePollingVariablesOrchestratorFactory;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IReturnAddress _returnAddress;
    private readonly CompletionHeader _header;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Reply callbacks set by a Handle method; OnSagaCompleted and OnSagaFailed unwrap them, so a
    /// Handle must run before the saga can end.
    /// </summary>
    private Option<Func<Task>> _completedFunc;
    private Option<Func<Task>> _failedFunc;
    /// <summary>
    /// Taken from the session snapshot in LoadSession and kept here, so the later steps still have
    /// them after RemoveDebuggingComponents clears them in the session.
    /// </summary>
    private Option<DebuggingTask> _debuggingTask;
    private Option<DebuggingComponent> _debuggingComponent;
    private Option<int> _sessionId;
    private Option<FList<string>> _programFilePaths;

    public ExecuteDebuggerCommandOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IAgent<ILanguageServerMessage> lspDispatcher,
        IRepositoryAgent<Session> sessionRepository,
        IRepositoryAgent<Project> projectRepository,
        IReturnAddress returnAddress,
        IMessageBus messageBus, 
        CompletionHeader header,
        IUpdatePollingVariablesOrchestratorFactory updatePollingVariablesOrchestratorFactory) 
        : base(errorHandler, logAgent)
    {
        _updatePollingVariablesOrchestratorFactory = updatePollingVariablesOrchestratorFactory;
        _lspDispatcher = lspDispatcher;
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _returnAddress = returnAddress;
        _messageBus = messageBus;
        _header = header;
        // All four commands share the same pipeline and differ only in the language-server step
        // and the reply type.
        RegisterHandler<ConfigureForStepInto>(Handle);
        RegisterHandler<ConfigureForStepOver>(Handle);
        RegisterHandler<ConfigureForStepOut>(Handle);
        RegisterHandler<ConfigureForContinueExecuting>(Handle);
    }

    private Task Handle(ConfigureForStepInto command)
    {
        // The two load steps come before the language-server step because it reads _sessionId and
        // _programFilePaths, and LoadProgramFilePaths needs _debuggingTask from LoadSession.
        AddReadOnlyStep(nameof(LoadSession),LoadSession);
        AddReadOnlyStep(nameof(LoadProgramFilePaths),LoadProgramFilePaths);
        AddPivotingStep(nameof(ExecuteStepInto), ExecuteStepInto);
        AddRepeatableStep(nameof(UpdateVariablesForDebuggingComponent),UpdateVariablesForDebuggingComponent);
        AddRepeatableStep(nameof(RemoveDebuggerMarkerFromPlugin),RemoveDebuggerMarkerFromPlugin);
        AddRepeatableStep(nameof(RemoveDebuggingComponents),RemoveDebuggingComponents);
        // The reply carries false when the saga completes and true when it fails.
        _completedFunc = Some<Func<Task>> (() => command.ReturnChannel.Send(new StepIntoResult(false)));
        _failedFunc = Some<Func<Task>>(() => command.ReturnChannel.Send(new StepIntoResult(true)));
        return Task.CompletedTask;
    }

    private Task Handle(ConfigureForStepOver command)
    {
        AddReadOnlyStep(nameof(LoadSession),LoadSession);
        AddReadOnlyStep(nameof(LoadProgramFilePaths),LoadProgramFilePaths);
        AddPivotingStep(nameof(ExecuteStepOver), ExecuteStepOver);
        AddRepeatableStep(nameof(UpdateVariablesForDebuggingComponent),UpdateVariablesForDebuggingComponent);
        AddRepeatableStep(nameof(RemoveDebuggerMarkerFromPlugin),RemoveDebuggerMarkerFromPlugin);
        AddRepeatableStep(nameof(RemoveDebuggingComponents),RemoveDebuggingComponents);
        _completedFunc = Some<Func<Task>> (() => command.ReturnChannel.Send(new StepOverResult(false)));
        _failedFunc = Some<Func<Task>>(() => command.ReturnChannel.Send(new StepOverResult(true)));
        return Task.CompletedTask;
    }

    private Task Handle(ConfigureForStepOut command)
    {
        AddReadOnlyStep(nameof(LoadSession),LoadSession);
        AddReadOnlyStep(nameof(LoadProgramFilePaths),LoadProgramFilePaths);
        AddPivotingStep(nameof(ExecuteStepOut), ExecuteStepOut);
        AddRepeatableStep(nameof(UpdateVariablesForDebuggingComponent),UpdateVariablesForDebuggingComponent);
        AddRepeatableStep(nameof(RemoveDebuggerMarkerFromPlugin),RemoveDebuggerMarkerFromPlugin);
        AddRepeatableStep(nameof(RemoveDebuggingComponents),RemoveDebuggingComponents);
        _completedFunc = Some<Func<Task>> (() => command.ReturnChannel.Send(new StepOutResult(false)));
        _failedFunc = Some<Func<Task>>(() => command.ReturnChannel.Send(new StepOutResult(true)));
        return Task.CompletedTask;
    }

    private Task Handle(ConfigureForContinueExecuting command)
    {
        AddReadOnlyStep(nameof(LoadSession),LoadSession);
        // LoadProgramFilePaths is left out here because ContinueExecutingCommand carries only the
        // session id.
        AddPivotingStep(nameof(ExecuteContinueExecuting), ExecuteContinueExecuting);
        AddRepeatableStep(nameof(UpdateVariablesForDebuggingComponent),UpdateVariablesForDebuggingComponent);
        AddRepeatableStep(nameof(RemoveDebuggerMarkerFromPlugin),RemoveDebuggerMarkerFromPlugin);
        AddRepeatableStep(nameof(RemoveDebuggingComponents),RemoveDebuggingComponents);
        _completedFunc = Some<Func<Task>> (() => command.ReturnChannel.Send(new ContinueExecutingResult(false)));
        _failedFunc = Some<Func<Task>>(() => command.ReturnChannel.Send(new ContinueExecutingResult(true)));
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Fills _sessionId, _debuggingTask and _debuggingComponent from one snapshot and only then
    /// continues; if the repository has no session, the saga fails.
    /// </summary>
    private Task LoadSession() =>
        _sessionRepository.Ask<Option<Session>>(new LoadSession())
            .Match(
                some: session =>
                    session.CreateSnapshot()
                        .AsTask()
                        .Peek(snapshot=>_sessionId = snapshot.UniqueId)
                        .Peek(snapshot=>_debuggingTask = snapshot.CurrentDebuggingTask)
                        .Peek(snapshot=> _debuggingComponent = snapshot.CurrentDebuggingComponent)
                        .Then(ContinueSaga),
                none: SagaFailure);
    
    /// <summary>
    /// Resolves the debugging task's program instance names to file paths; if the project
    /// repository returns none, the saga fails.
    /// </summary>
    private Task LoadProgramFilePaths()=>
        _projectRepository.Ask<Option<FList<string>>>(new LoadProgramFilePathsByNames(_debuggingTask.Unwrap().ProgramInstanceNames))
            .Match(
                some: programFilePaths => 
                    (_programFilePaths = programFilePaths).AsTask()
                        .Then(ContinueSaga),
                none: SagaFailure);

    /// <summary>
    /// The language server reports back through OnSuccess and OnFailure, so the saga moves on only
    /// when the server answers, not when Send returns.
    /// </summary>
    private Task ExecuteStepInto() =>
        _lspDispatcher.Send(new StepIntoCommand
        {
            SessionId = _sessionId.Unwrap(), 
            ProgramFileNames = _programFilePaths.Unwrap().ToImmutableArray(),
            OnSuccess = ContinueSaga, OnFailure = SagaFailure
        });

    private Task ExecuteStepOver() =>
        _lspDispatcher.Send(new StepOverCommand
        {
            SessionId = _sessionId.Unwrap(), 
            ProgramFileNames = _programFilePaths.Unwrap().ToImmutableArray(),
            OnSuccess = ContinueSaga, OnFailure = SagaFailure
        });

    private Task ExecuteStepOut() =>
        _lspDispatcher.Send(new StepOutCommand
        {
            SessionId = _sessionId.Unwrap(), 
            ProgramFileNames = _programFilePaths.Unwrap().ToImmutableArray(),
            OnSuccess = ContinueSaga, OnFailure = SagaFailure
        });

    private Task ExecuteContinueExecuting() =>
        _lspDispatcher.Send(new ContinueExecutingCommand
        {
            SessionId = _sessionId.Unwrap(),
            OnSuccess = ContinueSaga, OnFailure = SagaFailure
        });

    
    /// <summary>
    /// Throws InvalidOperationException when the session had no debugging component. It starts a
    /// child orchestrator whose trigger fires after one event, so that event's success or failure
    /// continues or fails this saga. This method never calls ContinueSaga itself.
    /// ConfigureForRemoveVariables is sent before Start so the child is set up before it runs.
    /// </summary>
    private Task UpdateVariablesForDebuggingComponent() =>
        _debuggingComponent.ThrowIfNone<InvalidOperationException>()
            .Tap(debuggingComponent =>
                Some<IOrchestrator>(
                        _updatePollingVariablesOrchestratorFactory.Create(
                            new UpdatePollingVariablesContext(
                                debuggingComponent.ComponentUId, 
                                Trigger.CreateByCount(
                                    count: 1, 
                                    completedFunc: ContinueSaga,
                                    errorFunc: SagaFailure),
                                debuggingComponent.PluginUrn)))
                    .Tap(orchestrator=>orchestrator.Send(new ConfigureForRemoveVariables()))
                    .Tap(orchestrator=>orchestrator.Start()))
            .Ignore();
    
    /// <summary>
    /// Sends the removal over the message bus and waits for the reply on a single-message return
    /// channel. result.Handle then continues the saga or fails it.
    /// </summary>
    private Task RemoveDebuggerMarkerFromPlugin() =>
        _debuggingComponent.ThrowIfNone<InvalidOperationException>()
            .Tap(component =>
                _messageBus.Send(
                    new RemoveDebuggerMarkerCommand(
                        _returnAddress.CreateSingleMessageChannel<RemoveDebuggerMarkerResult>(
                            result => result.Handle(ContinueSaga, SagaFailure)))
                    {
                        // The component's id and plugin urn, taken from the stored snapshot, tell
                        // the plugin which marker to remove.
                        ComponentUId = component.ComponentUId,
                        PluginUrn = component.PluginUrn
                    }));

    /// <summary>
    /// Runs last because it sets the session's debugging component and task to None. The earlier
    /// steps have already read both from the fields captured in LoadSession.
    /// </summary>
    private Task RemoveDebuggingComponents()=>
        _sessionRepository.Send(
            new UpdateSession(
                session=>
                    session.AsTask()
                        .Peek(s=>s.Execute(new UpdateDebuggingComponent(None)))
                        .Peek(s=>s.Execute(new UpdateDebuggingTask(None))),
                onSuccess: _ => ContinueSaga(),
                onFailure: SagaFailure));

    /// <summary>
    /// The reply is sent first, and the header is completed only after that send finishes.
    /// </summary>
    protected override Task OnSagaCompleted() =>
        _completedFunc.Unwrap()
            .Invoke()
            .Then(() => _header.Complete());

    protected override Task OnSagaFailed() =>
        _failedFunc.Unwrap()
            .Invoke()
            .Then(() => _header.Complete());
}
