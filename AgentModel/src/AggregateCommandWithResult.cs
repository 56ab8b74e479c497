/*
 * Abstract base for commands whose handlers return Result<Unit> through AggregateRoot.Execute.
 */
namespace AgentModel
{
    public abstract class AggregateCommandWithResult
    {
        protected AggregateCommandWithResult() { }
    }
}
