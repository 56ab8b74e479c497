/*
 * The base of ProjectTree's jobs: an Orchestrator (016) that changes the project through the
 * repository, publishes the bus events of the change and replies to the command once: success
 * when the saga completes, failure when it fails, is rejected or compensated. The header of the
 * confirming dispatcher is completed after the reply, which lets the next job run.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;

namespace ProjectTree.Application.ApplicationLayer;

internal abstract class ProjectOrchestrator : Orchestrator
{
    protected readonly IAgent<Exception> ErrorHandler;
    protected readonly IRepositoryAgent<Project> ProjectRepository;
    protected readonly IMessageBus Bus;
    private readonly CompletionHeader _header;

    /// <summary>
    /// The events of the last change made by ChangeProject, and the project after it.
    /// </summary>
    protected ImmutableArray<DomainEvent> RecordedEvents = ImmutableArray<DomainEvent>.Empty;
    protected OpenProject? ChangedProject;

    protected ProjectOrchestrator(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        IMessageBus messageBus,
        CompletionHeader header) : base(errorHandler, logAgent)
    {
        ErrorHandler = errorHandler;
        ProjectRepository = projectRepository;
        Bus = messageBus;
        _header = header;
    }

    /// <summary>
    /// Sends the reply of the command.
    /// </summary>
    protected abstract Task Reply(bool isFailure);

    /// <summary>
    /// A step: runs the change on the project; continues when it succeeds, otherwise fails the
    /// saga.
    /// </summary>
    protected async Task ChangeProject(Func<Project, Result<Unit>> change)
    {
        if (await TryChangeProject(change) is { } failure)
            await SagaFailure(failure.Message);
        else
            await ContinueSaga();
    }

    /// <summary>
    /// Runs the change on the project and keeps its events; a failure goes to the error agent and
    /// is returned (null on success).
    /// </summary>
    protected async Task<Exception?> TryChangeProject(Func<Project, Result<Unit>> change)
    {
        var result = await ProjectRepository.Update(change);
        if (result.Events.IsFailed)
        {
            await ErrorHandler.Send(result.Events.Error);
            return result.Events.Error;
        }

        RecordedEvents = result.Events.Value;
        ChangedProject = result.Project;
        return null;
    }

    /// <summary>
    /// A step: publishes the bus events of the last change.
    /// </summary>
    protected async Task PublishEvents()
    {
        if (ChangedProject is not null)
            foreach (var message in BusEvents.From(RecordedEvents, ChangedProject))
                await Bus.Send(message);

        await ContinueSaga();
    }

    /// <summary>
    /// The open project; when there is none the reason goes to the error agent and the saga
    /// fails (the result is then None).
    /// </summary>
    protected async Task<Option<OpenProject>> LoadOpenProject()
    {
        var project = await ProjectRepository.Load();
        if (!project.IsSome)
        {
            await ErrorHandler.Send(new InvalidOperationException(Properties.Resources.NoProjectOpened));
            await SagaFailure(Properties.Resources.NoProjectOpened);
        }

        return project;
    }

    protected override Task OnSagaCompleted() => Reply(false).Then(_header.Complete);

    protected override Task OnSagaFailed() => Reply(true).Then(_header.Complete);

    protected override Task OnSagaRejected() => Reply(true).Then(_header.Complete);
}
