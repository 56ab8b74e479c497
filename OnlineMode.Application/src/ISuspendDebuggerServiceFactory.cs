/*
 * Internal factory for an orchestrator that suspends the debugger, given a context and a
 * completion header.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

namespace OnlineMode.Application;

internal interface ISuspendDebuggerServiceFactory
{
   IOrchestrator Create(SuspendDebuggerContext context, CompletionHeader header);
}
