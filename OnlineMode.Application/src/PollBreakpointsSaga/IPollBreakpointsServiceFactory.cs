/*
 * Creates an orchestrator that polls breakpoints, taking only a completion header.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

namespace OnlineMode.Application.PollBreakpointsSaga;

public interface IPollBreakpointsServiceFactory
{
   IOrchestrator Create(CompletionHeader header);
}
