/*
 * Creates an orchestrator that shows the debugger location from a ShowDebuggerLocationContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application;

public interface IShowDebuggerLocationServiceFactory
{
   IOrchestrator Create(ShowDebuggerLocationContext context);
}
