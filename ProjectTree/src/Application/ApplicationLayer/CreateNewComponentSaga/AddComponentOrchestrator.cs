/*
 * Adds one component of a given kind: builds it from the command and the target component (its
 * name is the command's instance name, or a free name made from the target component's name when
 * that is empty), refuses a name in use, lets the kind's creation service make its files, adds it
 * to the project (the pivot) and publishes the events: PouComponentAddedEvent through the PouAdded
 * handler, the task-manager handler for a task manager. The outcome goes to the context's
 * callback.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Properties;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

/// <summary>
/// Runs three steps in the order the constructor registers them. PrepareComponent names and checks
/// the new snapshot and lets the creation service finish it. The pivoting step adds that snapshot
/// to the project through ChangeProject, and PublishAddedEvents dispatches the events that change
/// recorded. The _component field carries the prepared snapshot from the first step to the second.
/// Each step ends in ContinueSaga or SagaFailure, and Reply hands the failure flag to the context's
/// callback so the dispatching job follows the outcome. It is built with a new CompletionHeader,
/// not the dispatching job's.
/// </summary>
internal sealed class AddComponentOrchestrator : ProjectOrchestrator
{
    private readonly AddComponentContext _context;
    private readonly IComponentCreationService _creationService;
    private readonly IGenerateProjectComponentUniqueNameService _uniqueNames;
    private readonly IDomainEventHandler<PouAdded> _pouAddedHandler;
    private readonly ITaskManagerAddedEventHandler _taskManagerAddedHandler;
    /// <summary>
    /// Stays empty until PrepareComponent succeeds; the pivot adds whatever this holds, so it must
    /// be set before ContinueSaga.
    /// </summary>
    private ComponentSnapshot _component = new();

    public AddComponentOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IComponentCreationService creationService,
        IGenerateProjectComponentUniqueNameService uniqueNames,
        IDomainEventHandler<PouAdded> pouAddedHandler,
        ITaskManagerAddedEventHandler taskManagerAddedHandler,
        AddComponentContext context) : base(errorHandler, logAgent, projectRepository, messageBus, new CompletionHeader())
    {
        _context = context;
        _creationService = creationService;
        _uniqueNames = uniqueNames;
        _pouAddedHandler = pouAddedHandler;
        _taskManagerAddedHandler = taskManagerAddedHandler;

        // Name check and file creation come before the pivot, so a refusal leaves the project
        // unchanged.
        AddNonCompensableStep(nameof(PrepareComponent), PrepareComponent);
        AddPivotingStep("AddComponentToProject", () => ChangeProject(project => project.AddComponent(_component)));
        AddRepeatableStep(nameof(PublishEvents), PublishAddedEvents);
    }

    private async Task PrepareComponent()
    {
        var place = _context.Place;
        var command = _context.Command;
        // Example: an InstanceName of "  Main " gives "Main"; a null or blank one gives a free
        // name built from the target component's name.
        var name = string.IsNullOrWhiteSpace(command.InstanceName)
            ? _uniqueNames.Generate(place.Project.Project, place.TargetComponent.Name)
            : command.InstanceName.Trim();

        // On a taken name the error agent and the saga failure get the same message, and returning
        // without ContinueSaga keeps the saga from reaching the pivot.
        if (new Project(place.Project.Project).IsNameTaken(name))
        {
            await ErrorHandler.Send(new InvalidOperationException(string.Format(Resources.NameAlreadyInUse, name)));
            await SagaFailure(string.Format(Resources.NameAlreadyInUse, name));
            return;
        }

        var component = new ComponentSnapshot
        {
            UniqueId = command.NewComponentUId,
            Kind = place.Kind,
            Name = name,
            InstanceName = place.Kind == ComponentKind.Program ? name : string.Empty,
            TargetComponentId = place.TargetComponent.Id,
            PluginUrn = DeviceTarget.PluginUrnOf(place.TargetComponent),
            ParentUId = place.Parent.UniqueId,
            DeviceUId = command.DeviceComponentUId != Guid.Empty ? command.DeviceComponentUId
                : place.Parent.Kind == ComponentKind.Device ? place.Parent.UniqueId : place.Parent.DeviceUId
        };

        // The creation service may change the snapshot, such as setting FileNames, so its answer
        // replaces the one built here.
        var prepared = await _creationService.Prepare(component, place.Project);
        if (prepared.IsFailed)
        {
            await ErrorHandler.Send(prepared.Error);
            await SagaFailure(prepared.Error.Message);
            return;
        }

        _component = prepared.Value;
        await ContinueSaga();
    }

    private async Task PublishAddedEvents()
    {
        // Events with a dedicated handler go to it; every other event becomes bus messages built
        // against ChangedProject, which the pivot step sets.
        foreach (var ev in RecordedEvents)
        {
            switch (ev)
            {
                case PouAdded pouAdded:
                    await _pouAddedHandler.Handle(pouAdded);
                    break;
                case TaskManagerAdded taskManagerAdded:
                    await _taskManagerAddedHandler.Handle(taskManagerAdded);
                    break;
                default:
                    foreach (var message in BusEvents.From(ev, ChangedProject!))
                        await Bus.Send(message);
                    break;
            }
        }

        await ContinueSaga();
    }

    /// <summary>
    /// isFailure is true when the add did not happen.
    /// </summary>
    protected override Task Reply(bool isFailure) => _context.OnCompleted(isFailure);
}
