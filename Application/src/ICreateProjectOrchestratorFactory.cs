/*
 * Contract for creating a project-creation orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface ICreateProjectOrchestratorFactory
{
    IOrchestrator Create(CreateProjectContext context);
}
