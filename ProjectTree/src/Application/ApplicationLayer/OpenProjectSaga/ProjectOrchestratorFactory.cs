/*
 * The job of OpenProjectFromFileCommand: refuse a file that is not a .galtenix file, read the
 * project, refuse a project saved by a newer IDE (the third outcome of OpenProjectFromFileResult),
 * record the running IDE's version in it, load its device target (a missing package is reported
 * and the project opens without it: the add checks then refuse), keep it as the open project and
 * publish ComponentOpenedEvent for each component with a bus form and ProgramLinkedToTaskEvent for
 * each program link of each task.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Properties;

namespace ProjectTree.Application.ApplicationLayer.OpenProjectSaga;

public interface IOpenProjectOrchestratorFactory
{
    IOrchestrator Create(OpenProjectFromFileCommand command, CompletionHeader header);
}

internal sealed class ProjectOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    [InjectAgent(InjectingAgentType.LoadTargetsService)] IAgent loadTargetsService,
    [InjectAgent(InjectingAgentType.ProjectSerializer)] IAgent projectSerializer) : IOpenProjectOrchestratorFactory
{
    public IOrchestrator Create(OpenProjectFromFileCommand command, CompletionHeader header) =>
        new OpenProjectOrchestrator(errorHandler, logAgent, projectRepository, messageBus, loadTargetsService, projectSerializer, command, header);
}

internal sealed class OpenProjectOrchestrator : ProjectOrchestrator
{
    /// <summary>
    /// The file's extension is compared without regard to case, so an upper-case spelling of it
    /// passes CheckFileExtension.
    /// </summary>
    public const string ProjectFileExtension = ".galtenix";

    private readonly IAgent _loadTargetsService;
    private readonly IAgent _projectSerializer;
    private readonly OpenProjectFromFileCommand _command;
    /// <summary>
    /// Holds the project between steps: ReadProject fills it, CheckIdeVersion stamps it, and the
    /// last two steps store and publish it.
    /// </summary>
    private ProjectSnapshot _project = new();
    /// <summary>
    /// Set only by CheckIdeVersion; it makes Reply choose the version-mismatch outcome over the
    /// plain failure.
    /// </summary>
    private bool _isVersionMismatch;

    public OpenProjectOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IAgent loadTargetsService,
        IAgent projectSerializer,
        OpenProjectFromFileCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _loadTargetsService = loadTargetsService;
        _projectSerializer = projectSerializer;
        _command = command;

        // The steps run in the order they are added, and ProjectRepository.Store is called only in
        // KeepProject, so the open project is replaced only after the extension, the read, the
        // version check and the target load have passed.
        AddReadOnlyStep(nameof(CheckFileExtension), CheckFileExtension);
        AddReadOnlyStep(nameof(ReadProject), ReadProject);
        AddReadOnlyStep(nameof(CheckIdeVersion), CheckIdeVersion);
        AddReadOnlyStep(nameof(LoadProjectTarget), LoadProjectTarget);
        AddPivotingStep(nameof(KeepProject), KeepProject);
        AddRepeatableStep(nameof(PublishComponentsOpened), PublishComponentsOpened);
    }

    private async Task CheckFileExtension()
    {
        if (string.Equals(Path.GetExtension(_command.ProjectFileName), ProjectFileExtension, StringComparison.OrdinalIgnoreCase))
        {
            await ContinueSaga();
            return;
        }

        var reason = string.Format(Resources.WrongProjectFileExtension, _command.ProjectFileName);
        await ErrorHandler.Send(new InvalidOperationException(reason));
        await RejectSaga(reason);
    }

    /// <summary>
    /// A read failure fails the saga through the serializer's failure callback, and this step sends
    /// no reason to the error agent itself.
    /// </summary>
    private Task ReadProject() =>
        _projectSerializer.Send(new ReadProjectFile(_command.ProjectFileName,
            project =>
            {
                _project = project;
                return ContinueSaga();
            },
            () => SagaFailure()));

    private async Task CheckIdeVersion()
    {
        // A missing or unreadable IdeVersion and an equal version both pass. Example: a file saved
        // by 2.1 opened by 2.0 gives 2.1 > 2.0, so the saga is rejected and the mismatch flag is
        // set.
        if (Version.TryParse(_project.IdeVersion, out var savedBy) && savedBy > _command.IdeVersion)
        {
            _isVersionMismatch = true;
            var reason = string.Format(Resources.ProjectMadeByNewerIde, _command.ProjectFileName, savedBy, _command.IdeVersion);
            await ErrorHandler.Send(new InvalidOperationException(reason));
            await RejectSaga(reason);
            return;
        }

        // The record copy stamps the running IDE's version, which KeepProject then stores with the
        // project.
        _project = _project with { IdeVersion = _command.IdeVersion.ToString() };
        await ContinueSaga();
    }

    /// <summary>
    /// Success and failure both continue the saga, so a missing or mismatched target does not stop
    /// the project opening. The loaded target is discarded here because LoadTargetsService stores
    /// it in the target repository itself.
    /// </summary>
    private Task LoadProjectTarget() =>
        _loadTargetsService.Send(new LoadTarget(_project.Target.FileName, _project.Target.UId, _ => ContinueSaga(), ContinueSaga));

    private async Task KeepProject()
    {
        // The full path is stored, so a relative file name in the command ends up as an absolute
        // one.
        await ProjectRepository.Store(_project, Path.GetFullPath(_command.ProjectFileName));
        await ContinueSaga();
    }

    private async Task PublishComponentsOpened()
    {
        // The events are built from the same snapshot and full path that KeepProject stored.
        foreach (var message in BusEvents.Opened(new OpenProject(_project, Path.GetFullPath(_command.ProjectFileName), _project, false)))
            await Bus.Send(message);
        await ContinueSaga();
    }

    /// <summary>
    /// Success wins first; a failure then replies version-mismatch only when CheckIdeVersion set
    /// the flag, and plain failure otherwise.
    /// </summary>
    protected override Task Reply(bool isFailure) =>
        _command.Header.ResultChannel.Send(
            !isFailure ? OpenProjectFromFileResult.AsSuccessfully()
            : _isVersionMismatch ? OpenProjectFromFileResult.AsVersionMismatch()
            : OpenProjectFromFileResult.AsFailure());
}
