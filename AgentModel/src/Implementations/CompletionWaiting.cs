/*
 * Holds a pending completion with its deadline and originating message, for expiry tracking
 * through ITimeToLive.
 */
using System;
using System.Threading.Tasks;
using static FunctionalProgramming.TaskEx;

namespace AgentModel.Implementations
{
    internal readonly record struct CompletionWaiting : ITimeToLive
    {
        internal readonly TaskCompletionSource CompletionSource;

        internal readonly object OriginalMessage;

        public long Deadline { get; }

        public Func<Task> OnExpired { get; }

        internal CompletionWaiting(TaskCompletionSource completionSource, long deadline, object originalMessage, Func<Task> onExpired)
        {
            CompletionSource = completionSource;
            Deadline = deadline;
            OriginalMessage = originalMessage;

            // Wraps the callback so the completion source is set after it; TrySetResult does
            // nothing if the source already completed.
            OnExpired = () => onExpired().Then(completionSource.TrySetResult);
        }
    }
}
