/*
 * Creates an orchestrator that removes the breakpoints described by a RemoveBreakpointsContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application;

public interface IRemoveBreakpointsServiceFactory
{
   IOrchestrator Create(RemoveBreakpointsContext context);
}
