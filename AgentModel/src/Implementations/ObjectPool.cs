/*
 * Hands out reusable objects from a dataflow buffer. When the buffer is empty, it creates new ones
 * until maxSize objects exist, and after that it waits for a returned object. _currentSize counts
 * the objects created, not the ones available. Put returns an object to the buffer, Get takes one,
 * and Dispose completes the buffer and disposes whatever is still waiting in it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentModel.Implementations
{
    internal sealed class ObjectPool<T> : IDisposable
    {
        private readonly int _maxSize;
        private readonly int _timeoutMs;
        private readonly BufferBlock<T> _buffer;
        private readonly Func<T> _factory;
        private int _currentSize;
        private volatile bool _disposed;

        public ObjectPool(int initialCount, int maxSize, Func<T> factory, int timeoutMs = 0)
        {
            if (initialCount > maxSize) throw new ArgumentException("initialCount cannot exceed maxSize");
            // A value of -1 means Get waits without limit. With the default 0, a Get at the size
            // limit times out unless an object is already waiting.
            if (timeoutMs < -1) throw new ArgumentOutOfRangeException(nameof(timeoutMs), "Must be -1 for infinite or non-negative.");

            _maxSize = maxSize;
            _timeoutMs = timeoutMs;
            _factory = factory;
            _buffer = new BufferBlock<T>();
            
            for (var i = 0; i < initialCount; ++i)
            {
                var item = _factory();
                Interlocked.Increment(ref _currentSize);
                _buffer.Post(item);
            }
        }

        /// <summary>
        /// This is the number of objects created, whether they are in the buffer or handed out.
        /// </summary>
        public int Size => _currentSize;

        public Task<bool> Put(T item)
        {
            return !_disposed
                ? _buffer.SendAsync(item)
                : Task.FromException<bool>(new ObjectDisposedException(nameof(ObjectPool<T>)));
        }

        public Task<T> Get()
        {
            if (_disposed)
                return Task.FromException<T>(new ObjectDisposedException(nameof(ObjectPool<T>)));

            // Objects that are already waiting are preferred over creating new ones.
            if (_buffer.TryReceive(out var item))
                return Task.FromResult(item);

            // The compare-exchange claims a slot below maxSize without a lock. If another thread
            // changed the count first, the loop rereads it and tries again. At the limit, the code
            // falls through to waiting.
            while (true)
            {
                var snapshot = Volatile.Read(ref _currentSize);
                if (snapshot >= _maxSize)
                    break;

                var toUpdate = snapshot + 1;
                if (Interlocked.CompareExchange(ref _currentSize, toUpdate, snapshot) == snapshot)
                {
                    try
                    {
                        return Task.FromResult(_factory());
                    }
                    catch (Exception e)
                    {
                        // When the factory fails, the claimed slot is given back so the pool can
                        // still grow later.
                        Interlocked.Decrement(ref _currentSize);
                        return Task.FromException<T>(e);
                    }
                }
            }

            var tcs = new TaskCompletionSource<T>();
            _buffer.ReceiveAsync(TimeSpan.FromMilliseconds(_timeoutMs))
                .ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            // The dataflow timeout is replaced by a message saying that the pool
                            // limit was reached.
                            if (task.Exception?.InnerException is TimeoutException)
                            {
                                tcs.SetException(new TimeoutException(
                                    "No object available within timeout and pool limit reached"));
                                return;
                            }

                            tcs.SetException(task.Exception!);
                            return;
                        }

                        if (task.IsCanceled)
                        {
                            tcs.SetCanceled();
                            return;
                        }

                        // ExecuteSynchronously completes the returned task on the thread that
                        // finished the receive.
                        tcs.SetResult(task.Result);
                    }, TaskContinuationOptions.ExecuteSynchronously);

            return tcs.Task;
        }

        public void Dispose()
        {
            // Complete runs before the drain, so the buffer accepts no new objects while the
            // remaining ones are disposed.
            if (_disposed) return;

            _buffer.Complete();
            _disposed = true;

            // Dispose all items
            while (_buffer.TryReceive(out var item))
            {
                if (item is IDisposable disposable)
                    disposable.Dispose();
            }
        }
    }
}
