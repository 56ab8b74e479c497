/*
 * Contract for creating the orchestrator that removes all breakpoints; it takes no context.
 */
using AgentModel.Implementations.Saga;

namespace Application.RemoveBreakpointsSaga;

public interface IRemoveAllBreakpointsServiceFactory
{
    IOrchestrator Create();
}
