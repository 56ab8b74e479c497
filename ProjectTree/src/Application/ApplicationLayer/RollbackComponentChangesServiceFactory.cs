/*
 * The job of RollbackComponentChangesCommand: the component gets back the name the project file
 * holds for it (a program's instance name and task links follow) and, for a task, its program
 * links, with the events of what changed; file names follow the files on disk and stay.
 * A component the file does not hold yet is left as it is. Replies RollbackComponentChangesResult
 * whatever the outcome.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer;

public interface IRollbackComponentChangesFactory
{
    IOrchestrator Create(RollbackComponentChangesCommand command, CompletionHeader header);
}

internal sealed class RollbackComponentChangesServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus) : IRollbackComponentChangesFactory
{
    public IOrchestrator Create(RollbackComponentChangesCommand command, CompletionHeader header) =>
        new RollbackComponentChangesService(errorHandler, logAgent, projectRepository, messageBus, command, header);
}

internal sealed class RollbackComponentChangesService : ProjectOrchestrator
{
    private readonly RollbackComponentChangesCommand _command;
    private ComponentSnapshot? _saved;

    public RollbackComponentChangesService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        RollbackComponentChangesCommand command,
        CompletionHeader header) : base(errorHandler, logAgent, projectRepository, messageBus, header)
    {
        _command = command;

        AddReadOnlyStep(nameof(LoadSavedComponent), LoadSavedComponent);
        AddPivotingStep(nameof(RestoreComponent), RestoreComponent);
        AddRepeatableStep(nameof(PublishEvents), PublishEvents);
    }

    private async Task LoadSavedComponent()
    {
        var project = await LoadOpenProject();
        if (!project.IsSome)
            return;

        _saved = project.Unwrap().SavedProject.Components.Find(c => c.UniqueId == _command.ComponentUId);
        await ContinueSaga();
    }

    private Task RestoreComponent() =>
        _saved is null ? ContinueSaga() : ChangeProject(project => project.Restore(_saved));

    protected override Task Reply(bool isFailure) => _command.Header.ResultChannel.Send(new RollbackComponentChangesResult());
}
