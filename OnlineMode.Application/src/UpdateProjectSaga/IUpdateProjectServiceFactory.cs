/*
 * Internal factory for a project-update orchestrator that takes only a completion header.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

namespace OnlineMode.Application.UpdateProjectSaga;

internal interface IUpdateProjectServiceFactory
{
   IOrchestrator Create(CompletionHeader header);
}
