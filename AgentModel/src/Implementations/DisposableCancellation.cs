/*
 * Pairs a cancellation token with a cleanup callback that Dispose invokes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AgentModel.Implementations
{
    public readonly struct DisposableCancellation : IDisposable
    {
        private readonly Func<Task> _dispose;

        public CancellationToken Token { get; }

        internal DisposableCancellation(Func<Task> dispose, CancellationToken token)
        {
            _dispose = dispose;
            Token = token;
        }

        /// <summary>
        /// The callback's task is not awaited, so cleanup may still be running after Dispose
        /// returns.
        /// </summary>
        public void Dispose()
            => _dispose();
    }
}
