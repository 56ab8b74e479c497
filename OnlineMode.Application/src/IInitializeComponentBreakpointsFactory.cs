/*
 * Creates an orchestrator that initializes breakpoints from an InitializeBreakpointsContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application;

public interface IInitializeComponentBreakpointsFactory
{
   IOrchestrator Create(InitializeBreakpointsContext context);
}
