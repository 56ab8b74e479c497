/*
 * Contract for creating the file-renaming orchestrator from a ChangeFileNameContext.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IChangeFileNameByComponentNameServiceFactory
{
    IOrchestrator Create(ChangeFileNameContext context);
}
