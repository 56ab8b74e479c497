/*
 * Contract for creating an open-project orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IOpenProjectOrchestratorFactory
{
    IOrchestrator Create(OpenProjectContext context);
}
