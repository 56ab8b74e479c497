/*
 * Shared periodic timer. StartTimer atomically prepends each callback to an immutable list and
 * creates a single Timer on the first call. On each tick the Timer runs every registered callback
 * and then re-arms itself for one more interval. Now reports milliseconds since system start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FunctionalProgramming;

namespace AgentModel;

public sealed class TimeProvider : ITimeProvider
{
    private readonly int _interval;

    private Option<Timer> _timer;

    private FList<Action> _actions = FList.Empty;

    private int _timerStarted;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="interval">Интервал.</param>
    public TimeProvider(int interval)
    {
        _interval = interval;
    }

    /// <summary>
    /// Время в мс с момента запуска системы.
    /// </summary>
    public long Now => Environment.TickCount64;

    /// <summary>
    /// Запустить таймер.
    /// </summary>
    /// <param name="callback">Метод обратного вызова.</param>
    public void StartTimer(Action callback)
    {
        // AddFirst makes the most recently registered callback run first on each tick.
        FListInterlocked.Update(ref _actions, static (list, arg) => list.AddFirst(arg), callback);

        // Later calls only add a callback; the existing timer picks it up on its next tick.
        if (Interlocked.Exchange(ref _timerStarted, 1) != 0)
        {
            return;
        }

        _timer = new Timer(_ =>
        {
            Volatile.Read(ref _actions).ForEach(action => action());

            try
            {
                // Re-arming only after the callbacks makes the gap equal to the interval plus the
                // callback time, so ticks never overlap; after Dispose, the
                // ObjectDisposedException is swallowed and the cycle stops.
                _timer.Tap(timer => timer.Change(_interval, System.Threading.Timeout.Infinite));
            }
            catch (ObjectDisposedException)
            {
            }
        }, null, _interval, System.Threading.Timeout.Infinite);
    }

    public void Dispose()
    {
        _timer.Tap(timer => timer.Dispose());
    }

    public ValueTask DisposeAsync()
    {
        return _timer.Match(static timer => timer.DisposeAsync(),
            () => ValueTask.CompletedTask);
    }
}
