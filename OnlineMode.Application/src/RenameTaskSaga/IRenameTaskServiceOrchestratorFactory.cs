/*
 * Internal factory for an orchestrator that renames a task from a RenameTaskContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.RenameTaskSaga;

internal interface IRenameTaskServiceOrchestratorFactory
{
   internal IOrchestrator Create(RenameTaskContext context);
}
