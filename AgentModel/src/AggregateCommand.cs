/*
 * Abstract base for commands that AggregateRoot.Execute dispatches without a result.
 */
namespace AgentModel
{
    public abstract class AggregateCommand
    {
        protected AggregateCommand() { }
    }
}
