/*
 * Creates an orchestrator that runs a debugger command, taking only a completion header.
 */
using AgentModel.Implementations.Saga;
using AgentModel.Messages;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga;

public interface IExecuteDebuggerCommandOrchestratorFactory
{
   IOrchestrator Create(CompletionHeader header);
}
