/*
 * The job of SyncComponentNameCommand: the component takes the name its file gives (newName), as a
 * rename does (unique-name rule, a program's links follow). Replies SyncComponentNameResult.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;

public interface ISyncComponentNameOrchestratorFactory
{
    IOrchestrator Create(SyncComponentNameCommand command, CompletionHeader header);
}

internal sealed class SyncComponentNameOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), ISyncComponentNameOrchestratorFactory
{
    public IOrchestrator Create(SyncComponentNameCommand command, CompletionHeader header) =>
        CreateSaga(project => project.Rename(command.ComponentUId, command.NewName.Trim()),
            isFailure => command.Header.ResultChannel.Send(new SyncComponentNameResult(isFailure)), header);
}
