/*
 * Contract for building a rename orchestrator from a per-request ChangeFileNameContext.
 */
using AgentModel.Implementations.Saga;

namespace Application;

public interface IChangeFileNameByComponentNameServiceFactory
{
    IOrchestrator Create(ChangeFileNameContext context);
}
