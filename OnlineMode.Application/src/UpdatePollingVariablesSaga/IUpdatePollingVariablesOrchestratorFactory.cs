/*
 * Creates an orchestrator that updates the polled variables from an UpdatePollingVariablesContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.UpdatePollingVariablesSaga;

public interface IUpdatePollingVariablesOrchestratorFactory
{
   IOrchestrator Create(UpdatePollingVariablesContext context);
}
