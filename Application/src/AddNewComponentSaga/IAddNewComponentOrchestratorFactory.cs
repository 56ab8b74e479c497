/*
 * Contract for creating an add-component orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application.AddNewComponentSaga;

public interface IAddNewComponentOrchestratorFactory
{
    IOrchestrator Create(AddNewComponentContext context);
}
