/*
 * Base for commands that carry a callback, fixed at construction, which receives the Result of
 * execution.
 */
using System;
using System.Threading.Tasks;
using FunctionalProgramming;

namespace AgentModel
{
    public abstract class FunctionalCommand<TResult>
    {
        public Func<Result<TResult>, Task> OnExecuted { get; }

        protected FunctionalCommand(Func<Result<TResult>, Task> onExecuted)
        {
            OnExecuted = onExecuted;
        }
    }
}
