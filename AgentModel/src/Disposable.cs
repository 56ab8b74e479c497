/*
 * Wraps an action that runs on the first Dispose call; later calls do nothing.
 */
using System;

namespace AgentModel
{
    public class Disposable : IDisposable
    {
        /// <summary>
        /// Returns a new no-op instance on every access.
        /// </summary>
        public static Disposable Empty => new(() => { });

        private readonly Action _action;
        private bool _disposed;

        private Disposable(Action action)
            => _action = action;

        public static Disposable Create(Action action)
            => new(action);

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set only after the action returns, so if the action throws, a later
            // Dispose runs it again.
            _action();
            _disposed = true;
        }
    }
}
