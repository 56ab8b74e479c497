/*
 * Creates an orchestrator that adds a new breakpoint from its context.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application;

public interface IAddNewBreakpointFactory
{
   IOrchestrator Create(AddNewBreakpointContext context);
}
