/*
 * The job of CreateNewProjectCommand: load the device target named by the command, build the
 * project (id, IDE version, target, modification, authors) with its root device (the target's
 * "PLC" component) and the components the connectors attach by default, write the .galtenix
 * file (the pivot), keep the project as the open one and publish ProjectCreatedEvent, then
 * ComponentOpenedEvent for each component with a bus form. Replies CreateNewProjectResult.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Properties;
using TargetParser;
using DeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;

/// <summary>
/// The factory makes a new CreateNewProjectOrchestrator per command and passes the caller's
/// CompletionHeader to the ProjectOrchestrator base. Five steps run in the order registered. The
/// target arrives from the load-targets agent into _target, and BuildProject grows _project one
/// component at a time. The later steps write, store and announce that same snapshot. POU source
/// files are created while components are added, yet the project reaches the repository only after
/// the project file is written. Each step ends in ContinueSaga or SagaFailure, and Reply sends the
/// failure flag to the command's return address.
/// </summary>
public interface ICreateNewProjectOrchestratorFactory
{
    IOrchestrator Create(CreateNewProjectCommand command, CompletionHeader header);
}

internal sealed class CreateNewProjectOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    [InjectAgent(InjectingAgentType.LoadTargetsService)] IAgent loadTargetsService,
    [InjectAgent(InjectingAgentType.ProjectSerializer)] IAgent projectSerializer,
    IGenerateProjectComponentUniqueNameService uniqueNames,
    CreatePouComponentService pouService) : ICreateNewProjectOrchestratorFactory
{
    public IOrchestrator Create(CreateNewProjectCommand command, CompletionHeader header) =>
        new CreateNewProjectOrchestrator(errorHandler, logAgent, projectRepository, messageBus, loadTargetsService, projectSerializer,
            uniqueNames, pouService, command, header);
}

internal sealed class CreateNewProjectOrchestrator : ProjectOrchestrator
{
    private readonly IAgent _loadTargetsService;
    private readonly IAgent _projectSerializer;
    private readonly IGenerateProjectComponentUniqueNameService _uniqueNames;
    private readonly CreatePouComponentService _pouService;
    private readonly CreateNewProjectCommand _command;
    private DeviceTarget? _target;
    private ProjectSnapshot _project = new();

    public CreateNewProjectOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IAgent loadTargetsService,
        IAgent projectSerializer,
        IGenerateProjectComponentUniqueNameService uniqueNames,
        CreatePouComponentService pouService,
        CreateNewProjectCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _loadTargetsService = loadTargetsService;
        _projectSerializer = projectSerializer;
        _uniqueNames = uniqueNames;
        _pouService = pouService;
        _command = command;

        AddReadOnlyStep(nameof(LoadProjectTarget), LoadProjectTarget);
        AddNonCompensableStep(nameof(BuildProject), BuildProject);
        AddPivotingStep(nameof(WriteProject), WriteProject);
        AddRepeatableStep(nameof(KeepProject), KeepProject);
        AddRepeatableStep(nameof(PublishProjectCreated), PublishProjectCreated);
    }

    private Task LoadProjectTarget() =>
        _loadTargetsService.Send(new LoadTarget(_command.TargetFileName, _command.TargetUId,
            target =>
            {
                // Stored before continuing, because BuildProject reads it with the null-forgiving
                // operator.
                _target = target;
                return ContinueSaga();
            },
            () => SagaFailure(string.Format(Resources.TargetPackageNotFound, _command.TargetFileName))));

    private async Task BuildProject()
    {
        var target = _target!;
        var root = target.Description.RootComponent;
        // Without a root component the saga fails before any component is made.
        if (root is null)
        {
            await ErrorHandler.Send(new InvalidOperationException(string.Format(Resources.TargetHasNoRoot, target.UniqueId)));
            await SagaFailure();
            return;
        }

        // Revision starts at 1, and the target reference keeps only the file name part of the
        // package path.
        _project = new ProjectSnapshot
        {
            ProjectUId = _command.ProjectUId,
            IdeVersion = _command.GaltenixIdeVersion.ToString(),
            Revision = 1,
            Target = new TargetReference
            {
                FileName = Path.GetFileName(target.Description.PackageFileName),
                UId = target.UniqueId,
                Version = target.Version
            },
            Modification = _command.ModificationName,
            Authors = _command.Authors
        };

        // The root is its own device: one uid serves as both UniqueId and DeviceUId, with an empty
        // parent.
        var rootUId = Guid.NewGuid();
        // Pairs the snapshot with the command's project file name so the POU service can resolve
        // source file paths from it.
        var folder = new OpenProject(_project, _command.ProjectFileName, _project, false);
        var added = await Add(NewComponent(target, root, Guid.Empty, rootUId, rootUId), folder);
        if (added)
            added = await AddDefaultChildren(target, root, rootUId, rootUId, folder, [root.Id]);

        // When added is false, Add has already called SagaFailure, so nothing more happens here.
        if (added)
            await ContinueSaga();
    }

    /// <summary>
    /// Adds the default component of each connector of parentComponent that names one, and their
    /// defaults in turn (a component already on the path is not added again).
    /// </summary>
    private async Task<bool> AddDefaultChildren(DeviceTarget target, TargetComponentDescription parentComponent, Guid parentUId, Guid deviceUId,
        OpenProject folder, ImmutableHashSet<string> path)
    {
        foreach (var connector in parentComponent.Connectors ?? [])
        {
            // Skips connectors with no default, a default already on the path, or one the target
            // does not know. Example: A defaults to B and B to A; from A with path {A}, B is
            // added, then at B with path {A,B}, A is skipped.
            if (connector.ConnectedByDefaultComponentID is not { } childId || path.Contains(childId) || target.FindComponent(childId) is not { } child)
                continue;

            var childUId = Guid.NewGuid();
            // A child of kind Device becomes the device of its own subtree; other children inherit
            // the parent's device.
            var childDeviceUId = target.KindOf(child) == ComponentKind.Device ? childUId : deviceUId;
            // Depth first: a child and its whole subtree come before the next connector, and the
            // first failure returns false up through every level.
            if (!await Add(NewComponent(target, child, parentUId, childUId, childDeviceUId), folder) ||
                !await AddDefaultChildren(target, child, childUId, childDeviceUId, folder, path.Add(childId)))
                return false;
        }

        return true;
    }

    private ComponentSnapshot NewComponent(DeviceTarget target, TargetComponentDescription component, Guid parentUId, Guid uniqueId, Guid deviceUId)
    {
        var kind = target.KindOf(component);
        // The free name is checked against _project as built so far, which is why Add replaces
        // _project after each component.
        var name = _uniqueNames.Generate(_project, component.Name);
        return new ComponentSnapshot
        {
            UniqueId = uniqueId,
            Kind = kind,
            Name = name,
            InstanceName = kind == ComponentKind.Program ? name : string.Empty,
            TargetComponentId = component.Id,
            PluginUrn = DeviceTarget.PluginUrnOf(component),
            ParentUId = parentUId,
            DeviceUId = deviceUId
        };
    }

    private async Task<bool> Add(ComponentSnapshot component, OpenProject folder)
    {
        // Only POU kinds get a source file; a failed Prepare short-circuits through Bind, so
        // AddComponent does not run.
        var prepared = component.Kind.IsPou() ? await _pouService.Prepare(component, folder) : component;
        var project = new Project(_project);
        var result = prepared.Bind(c => project.AddComponent(c));
        if (result.IsFailed)
        {
            await ErrorHandler.Send(result.Error);
            await SagaFailure(result.Error.Message);
            return false;
        }

        // Refreshed after every add, so the next component's name and checks see this one.
        _project = project.CreateSnapshot();
        return true;
    }

    /// <summary>
    /// The serializer agent continues on success; its failure callback fails the saga without a
    /// message.
    /// </summary>
    private Task WriteProject() =>
        _projectSerializer.Send(new WriteProjectFile(_project, _command.ProjectFileName, _ => ContinueSaga(), () => SagaFailure()));

    private async Task KeepProject()
    {
        // Reached only after the file write succeeded; this keeps the snapshot as the open
        // project.
        await ProjectRepository.Store(_project, _command.ProjectFileName);
        await ContinueSaga();
    }

    private async Task PublishProjectCreated()
    {
        await Bus.Send(new ProjectCreatedEvent(_command.ProjectFileName));
        // Component opened messages follow ProjectCreatedEvent, in the order BusEvents.Opened
        // yields them.
        foreach (var message in BusEvents.Opened(new OpenProject(_project, _command.ProjectFileName, _project, false)))
            await Bus.Send(message);
        await ContinueSaga();
    }

    /// <summary>
    /// isFailure is true when the project was not created.
    /// </summary>
    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new CreateNewProjectResult(isFailure));
}
