/*
 * Creates an orchestrator that performs the reset described by a ResetContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.ResetSaga;

public interface IResetServiceFactory
{
   IOrchestrator Create(ResetContext context);
}
