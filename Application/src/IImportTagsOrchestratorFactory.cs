/*
 * Contract for creating a tag-import orchestrator from its context.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IImportTagsOrchestratorFactory
{
    IOrchestrator Create(ImportTagsContext context);
}
