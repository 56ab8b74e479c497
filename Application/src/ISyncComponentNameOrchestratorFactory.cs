/*
 * Contract for creating a component-name synchronization orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface ISyncComponentNameOrchestratorFactory
{
    IOrchestrator Create(SyncComponentNameContext context);
}
