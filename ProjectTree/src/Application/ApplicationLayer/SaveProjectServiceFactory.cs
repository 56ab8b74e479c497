/*
 * The job of SaveProjectCommand: a project changed since it was last read or written gets the
 * next revision; the project is written to its .galtenix file and recorded as saved. Replies
 * SaveProjectResult, a failure also when no project is open.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer;

public interface ISaveProjectServiceFactory
{
    IOrchestrator Create(SaveProjectCommand command, CompletionHeader header);
}

/// <summary>
/// The ProjectSerializer agent is chosen by the InjectAgent attribute on the projectSerializer
/// parameter.
/// </summary>
internal sealed class SaveProjectServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    [InjectAgent(InjectingAgentType.ProjectSerializer)] IAgent projectSerializer) : ISaveProjectServiceFactory
{
    public IOrchestrator Create(SaveProjectCommand command, CompletionHeader header) =>
        new SaveProjectService(errorHandler, logAgent, projectRepository, messageBus, projectSerializer, command, header);
}

internal sealed class SaveProjectService : ProjectOrchestrator
{
    private readonly IAgent _projectSerializer;
    private readonly SaveProjectCommand _command;
    /// <summary>
    /// The first step sets this field, and RaiseRevision may replace it. The later steps
    /// dereference it with ! and rely on LoadOpenProjectToSave having set it, since that step
    /// returns without continuing when no project is open.
    /// </summary>
    private OpenProject? _project;

    public SaveProjectService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        IAgent projectSerializer,
        SaveProjectCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _projectSerializer = projectSerializer;
        _command = command;

        // The steps run in this order: a read-only load, a non-compensable revision raise, the
        // file write as pivot, then a repeatable mark-as-saved.
        AddReadOnlyStep(nameof(LoadOpenProjectToSave), LoadOpenProjectToSave);
        AddNonCompensableStep(nameof(RaiseRevision), RaiseRevision);
        AddPivotingStep(nameof(WriteProject), WriteProject);
        AddRepeatableStep(nameof(MarkProjectAsSaved), MarkProjectAsSaved);
    }

    private async Task LoadOpenProjectToSave()
    {
        var project = await LoadOpenProject();
        if (!project.IsSome)
            return;

        _project = project.Unwrap();
        await ContinueSaga();
    }

    private async Task RaiseRevision()
    {
        // An unmodified project keeps its revision: one read at revision 4 and not changed is
        // written as 4. A modified one goes through NextRevision, for example to 5.
        if (!_project!.IsModified)
        {
            await ContinueSaga();
            return;
        }

        var result = await ProjectRepository.Update(project => project.NextRevision());
        // On a failed update result.Project may be null, so the earlier snapshot is kept.
        _project = result.Project ?? _project;
        // Here the error is neither sent to the error agent nor followed by published events,
        // unlike ChangeProject. It only fails the saga with its message.
        await (result.Events.IsOk ? ContinueSaga() : SagaFailure(result.Events.Error.Message));
    }

    /// <summary>
    /// The serializer's callbacks drive the saga: success continues to MarkProjectAsSaved, and
    /// failure calls SagaFailure without a message. The snapshot written is the one after the
    /// revision raise.
    /// </summary>
    private Task WriteProject() =>
        _projectSerializer.Send(new WriteProjectFile(_project!.Project, _project.FileName, _ => ContinueSaga(), () => SagaFailure()));

    private async Task MarkProjectAsSaved()
    {
        // The snapshot recorded as saved is the same one that was written to the file.
        await ProjectRepository.MarkSaved(_project!.Project);
        await ContinueSaga();
    }

    /// <summary>
    /// SaveProjectResult carries isFailure, which is also true when no project was open.
    /// </summary>
    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new SaveProjectResult(isFailure));
}
