/*
 * Handles a debugger suspension as a saga. It checks that an online session exists, loads the
 * suspended task by name and the component by file path, and records both in the session as the
 * current debugging task and component. It then starts a refresh of polling variables for that
 * component, opens the component's editor tab and marks the stopped range. Loaded values pass
 * between steps through Option fields, so the steps depend on running in the order they are
 * registered. The session update is the only step with a rollback, which restores the task and
 * component captured from a snapshot just before the change. Every ending completes the header,
 * but only completion publishes a DebuggerSuspendedEvent.
 */
using System;
using System.Threading.Tasks;

using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

using FunctionalProgramming;

using MessageBus;

using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Messages.ProjectRepository;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Application.Messages.TaskRepository;
using OnlineMode.Application.Properties;
using OnlineMode.Application.UpdatePollingVariablesSaga;
using OnlineMode.Messages.Events;

using JalmenexGaltenix.Messages;
using JalmenexGaltenix.Messages.CommandResults;
using JalmenexGaltenix.Messages.Commands;

using PluginsBridge.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;

using Messages = OnlineMode.Application.Messages;


namespace OnlineMode.Application;


/// <summary>
/// Describes where execution stopped: the task's name, the file path of the component, and the
/// range inside that component.
/// </summary>
public readonly struct SuspendDebuggerContext
{
  public string DebuggingTaskName { get; }
  public string DebuggingComponentFilePath { get; }
  public BoundaryObjects.Range Range { get; }

  public SuspendDebuggerContext(
    string debuggingTaskName,
    string debuggingComponentFilePath,
    BoundaryObjects.Range range)
  {
    DebuggingTaskName = debuggingTaskName;
    DebuggingComponentFilePath = debuggingComponentFilePath;
    Range = range;
  }
}


internal sealed class SuspendDebuggerService
  : Orchestrator
{
  private readonly IUpdatePollingVariablesOrchestratorFactory _updatePollingVariablesOrchestratorFactory;
  private readonly SuspendDebuggerContext _context;
  private readonly IRepositoryAgent<Project> _projectRepository;
  private readonly IRepositoryAgent<Session> _sessionRepository;
  private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
  private readonly IMessageBus _messageBus;
  private readonly IReturnAddress _returnAddress;
  private readonly CompletionHeader _header;

  /// <summary>
  /// _debuggingTask and _debuggingComponent hold the newly loaded values. The two _last fields hold
  /// what the session had before the update, so the rollback can restore it.
  /// </summary>
  private Option<DebuggingTask> _debuggingTask;
  private Option<DebuggingTask> _lastDebuggingTask;
  private Option<DebuggingComponent> _debuggingComponent;
  private Option<DebuggingComponent> _lastDebuggingComponent;

  public SuspendDebuggerService(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    SuspendDebuggerContext context,
    IRepositoryAgent<Project> projectRepository,
    IRepositoryAgent<TaskAggregate> taskRepository,
    IRepositoryAgent<Session> sessionRepository,
    IMessageBus messageBus,
    IReturnAddress returnAddress,
    IUpdatePollingVariablesOrchestratorFactory updatePollingVariablesOrchestratorFactory,
    CompletionHeader header)
    : base(errorHandler, logAgent)
  {
    _context = context;
    _projectRepository = projectRepository;
    _sessionRepository = sessionRepository;
    _taskRepository = taskRepository;
    _messageBus = messageBus;
    _returnAddress = returnAddress;
    _header = header;
    _updatePollingVariablesOrchestratorFactory = updatePollingVariablesOrchestratorFactory;

    AddReadOnlyStep("CanSuspendDebugger", CanSuspendDebugger);
    AddReadOnlyStep("LoadTask", LoadTask);
    AddReadOnlyStep("LoadDebuggableComponent", LoadDebuggableComponent);
    AddCompensableStep("UpdateSessionDebuggingComponents", UpdateSessionDebuggingComponents, RollbackSessionDebuggingComponents);
    AddPivotingStep("UpdateVariablesForDebuggingComponent", UpdateVariablesForDebuggingComponent);
    AddRepeatableStep("OpenDebuggingComponentEditor", OpenDebuggingComponentEditor);
    AddRepeatableStep("UpdateDebuggerLocation", UpdateDebuggerLocation);
  }

  /// <summary>
  /// When no session is loaded, the saga is rejected at this first step, before anything is read or
  /// changed.
  /// </summary>
  private Task CanSuspendDebugger() =>
    _sessionRepository
      .Ask<Option<Session>>(new Messages::SessionRepository.LoadSession())
      .Match(
        _ => ContinueSaga(),
        () => RejectSaga(Resources.OnlineSessionIsUnavailable));

  /// <summary>
  /// An unknown task name throws InvalidOperationException instead of rejecting the saga. The task
  /// is reduced to a DebuggingTask built from its unique id, name and program instance names.
  /// </summary>
  private Task LoadTask() =>
    _taskRepository
      .Ask<Option<TaskAggregate>>(new Messages::TaskRepository.LoadTaskByName(_context.DebuggingTaskName))
      .IfNone(() => throw new InvalidOperationException())
      .Tap(task => _debuggingTask = new DebuggingTask(task.UniqueId, task.Name, task.ProgramInstanceNames))
      .Tap(_ => ContinueSaga());

  /// <summary>
  /// Looks up the component by the context's file path and keeps only its UId and plugin URN as a
  /// DebuggingComponent. ContinueSaga runs after the lookup completes.
  /// </summary>
  private Task LoadDebuggableComponent() =>
    _projectRepository
      .Ask<Option<DebuggableComponent>>(new Messages::ProjectRepository.LoadDebuggableComponentByFilePath(_context.DebuggingComponentFilePath))
      .Tap(component => _debuggingComponent = new DebuggingComponent(component.ComponentUId, component.PluginUrn))
      .Then(ContinueSaga);

  /// <summary>
  /// The snapshot is taken before either command runs, so the _last fields capture the previous
  /// task and component. The task is updated before the component. Success continues the saga, and
  /// an error goes to SagaFailure.
  /// </summary>
  private Task UpdateSessionDebuggingComponents() =>
    _sessionRepository.Send(new Messages::SessionRepository.UpdateSession(
      session =>
        session.CreateSnapshot()
          .AsOption()
          .Tap(snapshot => _lastDebuggingTask = snapshot.CurrentDebuggingTask)
          .Tap(snapshot => _lastDebuggingComponent = snapshot.CurrentDebuggingComponent)
          .Tap(_ => session.Execute(new Domain.Session.Commands.UpdateDebuggingTask(_debuggingTask.Unwrap())))
          .Tap(_ => session.Execute(new Domain.Session.Commands.UpdateDebuggingComponent(_debuggingComponent.Unwrap())))
          .AsTask(),
      null,
      _ => ContinueSaga(),
      SagaFailure));

  /// <summary>
  /// Applies the saved previous task and then the saved previous component, in the same order as
  /// the update. Success continues compensation, and an error is reported as a critical
  /// compensation failure.
  /// </summary>
  private Task RollbackSessionDebuggingComponents() =>
    _sessionRepository.Send(new Messages::SessionRepository.UpdateSession(
      session =>
        Task.CompletedTask
          .Then(() => session.Execute(new Domain.Session.Commands.UpdateDebuggingTask(_lastDebuggingTask)))
          .Then(() => session.Execute(new Domain.Session.Commands.UpdateDebuggingComponent(_lastDebuggingComponent))),
      null,
      _ => CompensateSaga(),
      CriticalCompensationFailure));

  /// <summary>
  /// The trigger given to the child orchestrator is built with a count of 1, ContinueSaga and
  /// CompensateSaga. These are how this step moves the saga forward or back, because the method
  /// itself never calls either one. The child is configured for adding variables before it is
  /// started.
  /// </summary>
  private Task UpdateVariablesForDebuggingComponent() =>
    _debuggingComponent.ThrowIfNone<InvalidOperationException>()
      .Tap(debuggingComponent =>
      {
        var orchestratorOption = Prelude.Some(_updatePollingVariablesOrchestratorFactory.Create(
          new OnlineMode.Application.UpdatePollingVariablesSaga.UpdatePollingVariablesContext(
            debuggingComponent.ComponentUId,
            Trigger.CreateByCount(1, ContinueSaga, CompensateSaga),
            debuggingComponent.PluginUrn)));

        return orchestratorOption
          .Tap(orchestrator => orchestrator.Send(new OnlineMode.Application.UpdatePollingVariablesSaga.ConfigureForAddVariables()))
          .Tap(orchestrator => orchestrator.Start());
      })
      .Ignore();

  /// <summary>
  /// The reply channel is created before the command is sent. Its handler continues the saga when
  /// the tab opens and calls SagaFailure otherwise.
  /// </summary>
  private Task OpenDebuggingComponentEditor() =>
    Prelude
      .Some(_returnAddress.CreateSingleMessageChannel<OpenComponentEditorTabResult>(result => result.Handle(ContinueSaga, SagaFailure)))
      .Tap(returnChannel =>
        _messageBus.Send(new OpenComponentEditorTabCommand(
          returnChannel,
          _debuggingComponent.Unwrap().PluginUrn,
          _debuggingComponent.Unwrap().ComponentUId)));

  /// <summary>
  /// Translator.To converts the context's range into the form the command carries. The command also
  /// names the component by its UId and plugin URN.
  /// </summary>
  private Task UpdateDebuggerLocation() =>
    _messageBus.Send(new UpdateDebuggerLocationCommand(_returnAddress.CreateSingleMessageChannel<UpdateDebuggerLocationResult>(result => result.Handle(ContinueSaga, SagaFailure)))
    {
      ComponentUId = _debuggingComponent.Unwrap().ComponentUId,
      PluginUrn = _debuggingComponent.Unwrap().PluginUrn,
      Range = Translator.To(_context.Range)
    });

  /// <summary>
  /// The event is sent before the header is completed.
  /// </summary>
  protected override Task OnSagaCompleted() =>
    _messageBus
      .Send(new DebuggerSuspendedEvent(_debuggingTask.Unwrap().ComponentUId))
      .Then(() => _header.Complete());

  /// <summary>
  /// Failure, compensation, compensation failure and rejection all only complete the header and
  /// publish no event.
  /// </summary>
  protected override Task OnSagaFailed() =>
    Task.CompletedTask
      .Then(() => _header.Complete());

  protected override Task OnSagaCompensated() =>
    Task.CompletedTask
      .Then(() => _header.Complete());

  protected override Task OnCompensationFailed(string stepName) =>
    Task.CompletedTask
      .Then(() => _header.Complete());

  protected override Task OnSagaRejected() =>
    Task.CompletedTask
      .Then(() => _header.Complete());
}
