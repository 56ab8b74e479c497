/*
 * Pools arrays in buckets whose sizes are multiples of a base length, each bucket a bounded
 * channel of free arrays. Rent rounds the request up to a bucket and wraps the array in a
 * RentedArray. Disposing the wrapper writes the buffer back to the bucket matching its length.
 * Requests above the largest bucket get plain arrays that are never pooled.
 */
using System.Collections.Immutable;
using System.Threading.Channels;
using AgentModel.Contract;
using AgentModel.Properties;

namespace AgentModel.Implementations;

public readonly struct RentedArray<T> : IDisposable
{
    private readonly ArrayPoolAgent<T> _pool;
    private readonly bool _isReturn;
    private readonly bool _isClear;

    /// <summary>
    /// Count is the requested length; Buffer may be longer, because it is sized to the bucket.
    /// </summary>
    public int Count { get; }
    public T[] Buffer { get; }

    internal RentedArray(T[] buffer, int count, ArrayPoolAgent<T> pool, bool isReturn = true, bool isClear = false)
    {
        _pool = pool;
        _isReturn = isReturn;
        _isClear = isClear;
        Buffer = buffer;
        Count = count;
    }

    public void Dispose()
    {
        // Unpooled arrays are simply dropped; pooled ones are optionally cleared so the next
        // renter sees no old data.
        if (!_isReturn)
            return;

        if (_isClear) Array.Clear(Buffer);

        _pool.Return(this);
    }
}

public sealed class ArrayPoolAgent<T>
{
    private readonly int _maxQueueCapacity;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly int _initialBufferLength;
    private readonly ImmutableSortedDictionary<int, Channel<T[]>> _buffers;
    private readonly ISyncAgent<LogMessage> _syncLogAgent;

    public ArrayPoolAgent(int maxArrayLength, int maxQueueCapacity, int initialBufferLength = 1_024, IAgent<LogMessage> logAgent = null)
    {
        _maxQueueCapacity = maxQueueCapacity;
        _logAgent = logAgent;

        // Rounds the base length up to a multiple of 8: 1000 stays 1000, and 1001 becomes 1008.
        _initialBufferLength =
            Math.DivRem(initialBufferLength, 8, out var rem) * 8 +
            (rem != 0 ? 8 : 0);

        // One bucket per multiple of the base length up to the maximum: a maximum of 5000 with
        // base 1024 gives keys 1024, 2048, 3072, 4096 and 5120.
        _buffers = Enumerable.Range(1, (int)Math.Ceiling((double)maxArrayLength / _initialBufferLength))
            .ToImmutableSortedDictionary(key => _initialBufferLength * key, _ => Channel.CreateBounded<T[]>(maxQueueCapacity));

        // Return is synchronous, so its failures are logged through a synchronous child agent that
        // forwards to the log agent.
        if (logAgent is not null)
            _syncLogAgent = Agent.StartSync<LogMessage>(Agent.NameAsChild<ArrayPoolAgent<T>>(logAgent.Name), 
                msg => _logAgent.Send(msg));
    }

    public async Task<RentedArray<T>> Rent(int length, bool isClearBeforeReturn = false)
    {
        if (length > _buffers.Last().Key)
        {
            if (_logAgent is not null)
                await _logAgent.Send(new LogMessage(Resources.ArrayPool_RentedArraySizeMoreMax, length));

            return new RentedArray<T>(new T[length], length, this, false, isClearBeforeReturn);
        }
        
        // Rounds up to a bucket key, e.g. 1500 with base 1024 becomes 2048; the key exists because
        // length is at most the last key.
        var roundedLength = length % _initialBufferLength == 0 ? length : 
            (int)Math.Ceiling((double)length / _initialBufferLength) * _initialBufferLength;
        
        var channel = _buffers[roundedLength];
        if (channel.Reader.TryRead(out var array))
            return new RentedArray<T>(array, length, this, isClear: isClearBeforeReturn);

        if (channel.Reader.Count < _maxQueueCapacity)
            return new RentedArray<T>(new T[roundedLength], length, this, isClear: isClearBeforeReturn);

        if (_logAgent is not null)
            await _logAgent.Send(new LogMessage(Resources.ArrayPool_InputQueueCountMoreMax, roundedLength));
        
        // Exact-size array marked not to return, so it never enters a bucket.
        return new RentedArray<T>(new T[length], length, this, false, isClearBeforeReturn);
    }

    internal void Return(RentedArray<T> array)
    {
        // Looks up the bucket by buffer length, so only bucket-sized arrays arrive here; when the
        // channel is full, the array is dropped and logged.
        var writer = _buffers[array.Buffer.Length];
        if (!writer.Writer.TryWrite(array.Buffer) && _syncLogAgent is not null)
            _syncLogAgent.Post(
                new LogMessage(Resources.ArrayPool_CouldNotReturnArrayToPool, array.Buffer.Length, _maxQueueCapacity, writer.Reader.Count));
    }

    public StopWaiting Stop()
    {
        // Completing the writers makes later returns fail TryWrite; the returned task waits for
        // the log agent to stop.
        foreach (var buffer in _buffers.Values)
        {
            buffer.Writer.TryComplete();
        }

        return new StopWaiting(_syncLogAgent?.Stop().CompletionTask ?? Task.CompletedTask);
    }
}
