/*
 * Contract for creating a rename-component orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IRenameComponentOrchestratorFactory
{
    IOrchestrator Create(RenameComponentContext context);
}
