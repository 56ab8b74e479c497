/*
 * Internal factory for an orchestrator that unlinks a program from a task, given its context.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.UnlinkProgramFromTaskSaga;

internal interface IUnlinkProgramFromTaskServiceFactory
{
   internal IOrchestrator Create(UnlinkProgramFromTaskContext context);
}
