/*
 * The job of AddNewComponentCommand: the can-add check (the parent's target component must have a
 * connector that takes the component and has room), then the add job of the component's kind;
 * the reply (AddNewComponentResult) goes out through the result adapter.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus.MessageHeaders;
using ProjectTree.Application.Domain;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

/// <summary>
/// The factory makes one AddNewProjectComponentOrchestrator per command and passes its own
/// FactoryOf as a function, so the kind-specific factory is chosen only after the check has
/// produced a place. The orchestrator runs a read-only check step that stores the AddingPlace in
/// _place. It then runs a pivoting step that starts the child add job and maps the child's outcome
/// onto this saga. Completion, failure and rejection each reply through the result adapter to the
/// command's return address and then complete the header given to Create.
/// </summary>
public interface IAddNewProjectComponentOrchestratorFactory
{
    /// <summary>
    /// The header is completed only after the reply has been sent, for every outcome.
    /// </summary>
    IOrchestrator Create(AddNewComponentCommand command, CompletionHeader header);
}

/// <summary>
/// Sends the reply of AddNewComponentCommand.
/// </summary>
public interface ICreateComponentResultAdapter
{
    Task Reply(ReturnAddressHeader<AddNewComponentResult> header, bool isFailure);
}

internal sealed class CreateNewComponentResultAdapter : ICreateComponentResultAdapter
{
    /// <summary>
    /// isFailure goes into the result unchanged; true means the component was not added.
    /// </summary>
    public Task Reply(ReturnAddressHeader<AddNewComponentResult> header, bool isFailure) =>
        header.ResultChannel.Send(new AddNewComponentResult(isFailure));
}

internal sealed class AddNewProjectComponentOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    ICheckComponentAddingPossibilityService addingPossibility,
    ICreateComponentResultAdapter resultAdapter,
    IAddPouComponentOrchestratorFactory pouFactory,
    ITaskOrchestratorFactory taskFactory,
    ITaskManagerOrchestratorFactory taskManagerFactory,
    ICommunicationsOrchestratorFactory communicationsFactory,
    ICommunicationComponentOrchestratorFactory communicationComponentFactory,
    IConfiguratorDeviceOrchestratorFactory configuratorDeviceFactory,
    IDeviceOrchestratorFactory deviceFactory) : IAddNewProjectComponentOrchestratorFactory
{
    public IOrchestrator Create(AddNewComponentCommand command, CompletionHeader header) =>
        new AddNewProjectComponentOrchestrator(errorHandler, logAgent, addingPossibility, resultAdapter, FactoryOf, command, header);

    /// <summary>
    /// Example: a Function goes to the POU factory; Device, and any kind not listed, goes to
    /// deviceFactory.
    /// </summary>
    private IAddComponentOrchestratorFactory FactoryOf(ComponentKind kind) => kind switch
    {
        ComponentKind.Program or ComponentKind.Function or ComponentKind.FunctionBlock => pouFactory,
        ComponentKind.Task => taskFactory,
        ComponentKind.TaskManager => taskManagerFactory,
        ComponentKind.CommunicationInterface => communicationsFactory,
        ComponentKind.CommunicationComponent => communicationComponentFactory,
        ComponentKind.ConfiguratorDevice => configuratorDeviceFactory,
        _ => deviceFactory
    };
}

internal sealed class AddNewProjectComponentOrchestrator : Orchestrator
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly ICheckComponentAddingPossibilityService _addingPossibility;
    private readonly ICreateComponentResultAdapter _resultAdapter;
    private readonly Func<ComponentKind, IAddComponentOrchestratorFactory> _factoryOf;
    private readonly AddNewComponentCommand _command;
    private readonly CompletionHeader _header;
    /// <summary>
    /// Null until the check step succeeds; AddComponent reads it with the null-forgiving operator.
    /// </summary>
    private AddingPlace? _place;

    public AddNewProjectComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        ICheckComponentAddingPossibilityService addingPossibility,
        ICreateComponentResultAdapter resultAdapter,
        Func<ComponentKind, IAddComponentOrchestratorFactory> factoryOf,
        AddNewComponentCommand command,
        CompletionHeader header) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _addingPossibility = addingPossibility;
        _resultAdapter = resultAdapter;
        _factoryOf = factoryOf;
        _command = command;
        _header = header;

        AddReadOnlyStep(nameof(CheckComponentAddingPossibility), CheckComponentAddingPossibility);
        AddPivotingStep(nameof(AddComponent), AddComponent);
    }

    private async Task CheckComponentAddingPossibility()
    {
        // Check reloads project and target, so the place reflects their state when this step runs.
        var place = await _addingPossibility.Check(_command.ParentComponentUId, _command.TargetComponentId);
        if (place.IsFailed)
        {
            await _errorHandler.Send(place.Error);
            // Rejects rather than fails, as nothing has changed yet; OnSagaRejected still replies
            // as a failure.
            await RejectSaga(place.Error.Message);
            return;
        }

        _place = place.Value;
        await ContinueSaga();
    }

    /// <summary>
    /// This step does not continue by itself: the saga waits for the child's Reply, where true
    /// calls SagaFailure and false calls ContinueSaga.
    /// </summary>
    private Task AddComponent() =>
        _factoryOf(_place!.Kind)
            .Create(new AddComponentContext(_command, _place, isFailure => isFailure ? SagaFailure() : ContinueSaga()))
            .Start();

    /// <summary>
    /// False in the reply means success.
    /// </summary>
    protected override async Task OnSagaCompleted()
    {
        await _resultAdapter.Reply(_command.Header, false);
        _header.Complete();
    }

    protected override async Task OnSagaFailed()
    {
        await _resultAdapter.Reply(_command.Header, true);
        _header.Complete();
    }

    /// <summary>
    /// A rejection replies exactly like a failure, so the caller sees a single failure flag.
    /// </summary>
    protected override Task OnSagaRejected() => OnSagaFailed();
}
