/*
 * Internal factory for an orchestrator that links a program to a task.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.LinkProgramToTaskSaga;

internal interface ILinkProgramToTaskServiceFactory
{
   internal IOrchestrator Create(LinkToProgramContext context);
}
