/*
 * Base for commands that carry their own completion callbacks: OnSuccess receives the result, and
 * OnFailure is run on failure.
 */
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public abstract class Command<TResult>
    {
        private static readonly Func<Task> _failure = () => Task.CompletedTask;

        public Func<TResult, Task> OnSuccess { get; }
        public Func<Task> OnFailure { get; }

        protected Command(Func<TResult, Task> onSuccess, Func<Task>? onFailure = null)
        {
            OnSuccess = onSuccess;
            // With no onFailure, a shared callback that returns a completed task is used, so
            // OnFailure is never null.
            OnFailure = onFailure ?? _failure;
        }
    }
}
