/*
 * The job of AddProgramLinksToTaskCommand: the can-link check (the task's limit of programs), then
 * the programs are linked at their indexes; ProgramLinkedToTaskEvent is published per link.
 * Replies AddProgramLinksToTaskResult.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;

public interface ILinkProgramsToTaskOrchestratorFactory
{
    IOrchestrator Create(AddProgramLinksToTaskCommand command, CompletionHeader header);
}

/// <summary>
/// Adds only the can-link service to what ProjectUpdateSagaFactory already takes, because the whole
/// job is assembled by that base's CreateSaga.
/// </summary>
internal sealed class LinkProgramsToTaskOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    ICheckComponentAddingPossibilityService linkingPossibility)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), ILinkProgramsToTaskOrchestratorFactory
{
    /// <summary>
    /// Three delegates make the saga: the project change links ProgramNames at LinkIndexes to the
    /// task, the reply sends AddProgramLinksToTaskResult with the saga's failure flag, and the
    /// check gets ProgramNames.Length, so a command with three names asks whether the task can take
    /// three more programs.
    /// </summary>
    public IOrchestrator Create(AddProgramLinksToTaskCommand command, CompletionHeader header) =>
        CreateSaga(project => project.LinkPrograms(command.TaskComponentUId, command.LinkIndexes, command.ProgramNames),
            isFailure => command.Header.ResultChannel.Send(new AddProgramLinksToTaskResult(isFailure)), header,
            () => linkingPossibility.CheckProgramLinking(command.TaskComponentUId, command.ProgramNames.Length));
}
