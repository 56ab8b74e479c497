/*
 * Internal factory for an orchestrator that renames a project component from its context.
 */
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.RenameProjectComponent;

internal interface IRenameProjectComponentServiceFactory
{
   internal IOrchestrator Create(RenameProjectComponentContext context);
}
