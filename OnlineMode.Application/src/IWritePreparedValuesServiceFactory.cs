/*
 * Creates an orchestrator that writes the prepared values described by a
 * WritePreparedValuesContext.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application;

public interface IWritePreparedValuesServiceFactory
{
   IOrchestrator Create(WritePreparedValuesContext context);
}
