/*
 * Contract for creating a reset-all orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IResetAllOrchestratorFactory
{
    IOrchestrator Create(ResetAllContext context);
}
