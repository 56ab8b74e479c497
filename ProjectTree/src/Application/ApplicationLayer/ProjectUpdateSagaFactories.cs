/*
 * The factories of the jobs that are one change of the project (ProjectUpdateSaga): remove a
 * component with its descendants (the links of removed programs go too), unlink a program from a
 * task, rename a component. Each reply goes to the command's channel.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer;

/// <summary>
/// Each factory builds a new orchestrator for one command. The CompletionHeader it receives is
/// completed after that orchestrator's reply.
/// </summary>
public interface IRemoveComponentOrchestratorFactory
{
    /// <summary>
    /// Unlike the other factories, this one takes the component's id and the reply header
    /// separately instead of a command.
    /// </summary>
    IOrchestrator Create(Guid componentUId, ReturnAddressHeader<RemoveComponentResult> replyHeader, CompletionHeader header);
}

public interface IUnlinkProgramFromTaskOrchestratorFactory
{
    IOrchestrator Create(RemoveProgramLinkFromTaskCommand command, CompletionHeader header);
}

public interface IRenameComponentServiceFactory
{
    IOrchestrator Create(RenameComponentCommand command, CompletionHeader header);
}

/// <summary>
/// The shared dependencies of the one-change jobs.
/// </summary>
internal abstract class ProjectUpdateSagaFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus)
{
    /// <summary>
    /// Every call builds a new ProjectUpdateSaga. None of the factories in this file pass a check,
    /// so their jobs start at the change step.
    /// </summary>
    protected IOrchestrator CreateSaga(Func<Project, Result<Unit>> change, Func<bool, Task> reply, CompletionHeader header,
        Func<Task<Result<Unit>>>? check = null) =>
        new ProjectUpdateSaga(errorHandler, logAgent, projectRepository, messageBus, change, reply, header, check);
}

internal sealed class RemoveComponentOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), IRemoveComponentOrchestratorFactory
{
    /// <summary>
    /// The change runs inside the repository's update, and its Result decides whether the saga goes
    /// on or fails. The reply lambda receives isFailure as true when the saga fails or is rejected,
    /// and false when it completes.
    /// </summary>
    public IOrchestrator Create(Guid componentUId, ReturnAddressHeader<RemoveComponentResult> replyHeader, CompletionHeader header) =>
        CreateSaga(project => project.RemoveComponent(componentUId),
            isFailure => replyHeader.ResultChannel.Send(new RemoveComponentResult(isFailure)), header);
}

internal sealed class UnlinkProgramFromTaskOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), IUnlinkProgramFromTaskOrchestratorFactory
{
    /// <summary>
    /// The program is named by ProgramName, not by an id. The reply type is RemoveComponentResult,
    /// the same type the remove job sends.
    /// </summary>
    public IOrchestrator Create(RemoveProgramLinkFromTaskCommand command, CompletionHeader header) =>
        CreateSaga(project => project.UnlinkProgram(command.TaskComponentUId, command.ProgramName),
            isFailure => command.Header.ResultChannel.Send(new RemoveComponentResult(isFailure)), header);
}

/// <summary>
/// A program's instance name follows its name, with the task links (see Project.Rename).
/// </summary>
internal sealed class RenameComponentServiceFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), IRenameComponentServiceFactory
{
    /// <summary>
    /// NewName is trimmed before Rename, so "  Main " arrives as "Main" and a whitespace-only name
    /// arrives as "".
    /// </summary>
    public IOrchestrator Create(RenameComponentCommand command, CompletionHeader header) =>
        CreateSaga(project => project.Rename(command.ComponentUId, command.NewName.Trim()),
            isFailure => command.Header.ResultChannel.Send(new RenameComponentResult(isFailure)), header);
}
