/*
 * The job of RemoveCommunicationComponentCommand: removes a communication component (or
 * interface) with the devices under it; another kind of component is refused.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Properties;

namespace ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;

/// <summary>
/// This factory builds the job of a RemoveCommunicationComponentCommand, using the one-change saga
/// from ProjectUpdateSagaFactory.
/// </summary>
public interface IRemoveCommunicationComponentOrchestratorFactory
{
    IOrchestrator Create(RemoveCommunicationComponentCommand command, CompletionHeader header);
}

internal sealed class RemoveCommunicationComponentOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus)
    : ProjectUpdateSagaFactory(errorHandler, logAgent, projectRepository, messageBus), IRemoveCommunicationComponentOrchestratorFactory
{
    /// <summary>
    /// The kind is tested inside the same change function that removes, on the project the
    /// repository passes in. For example, a found component of kind Device becomes an
    /// InvalidOperationException failure whose message is formatted with its name. That failure
    /// fails the saga and nothing is removed. When Find finds nothing, RemoveComponent is still
    /// called with the id, so its own result decides the outcome.
    /// </summary>
    public IOrchestrator Create(RemoveCommunicationComponentCommand command, CompletionHeader header) =>
        CreateSaga(project => project.Find(command.RemovingComponentUId).Match(
                component => component.Kind is ComponentKind.CommunicationComponent or ComponentKind.CommunicationInterface
                    ? project.RemoveComponent(component.UniqueId)
                    : new InvalidOperationException(string.Format(Resources.NotACommunicationComponent, component.Name)),
                () => project.RemoveComponent(command.RemovingComponentUId)),
            isFailure => command.Header.ResultChannel.Send(new RemoveComponentResult(isFailure)), header);
}
