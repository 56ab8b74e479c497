/*
 * One-shot timer that can be cancelled. Start schedules a Timer to fire once after the timeout;
 * the _isCompleted flag, switched from 0 to 1 by CompareExchange, decides whether firing or
 * TryCancel wins. Only the winner acts: firing disposes the timer and runs the callback, while
 * cancelling runs the cancel action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FunctionalProgramming;
using AgentModel.Contract;
using static FunctionalProgramming.Prelude;

namespace AgentModel;

/// <summary>
/// Таймер для обработки таймаутов.
/// </summary>
public sealed class Timeout
{
    /// <summary>
    /// 0 while pending; 1 once the timer has fired or been cancelled.
    /// </summary>
    private int _isCompleted;

    private readonly Action _cancel;

    /// <summary>
    /// Создать таймер с бесконечным интервалом.
    /// </summary>
    /// <returns>Таймер.</returns>
    public static Timeout AsInfinite()
    {
        // Never fires; its first TryCancel returns true and later calls return false.
        return new Timeout(() => { });
    }

    private Timeout(Action cancel)
    {
        _cancel = cancel;
    }

    /// <summary>
    /// Попробовать отменить таймер.
    /// </summary>
    /// <returns><see langword="true"/> в случае успешной отмены таймера, иначе <see langword="false"/>.</returns>
    public bool TryCancel()
    {
        // The first caller flips 0 to 1, runs _cancel and gets true; a second call, or a call
        // after the timer fired, gets false.
        return Some(Unit.Default)
            .Where(_ => Interlocked.CompareExchange(ref _isCompleted, 1, 0) == 0)
            .Tap(_ => _cancel())
            .Match(_ => true,
                   () => false);
    }

    /// <summary>
    /// Запустить таймер.
    /// </summary>
    /// <param name="timeout">Значение таймаута в мс.</param>
    /// <param name="callback">Обработчик таймаута.</param>
    /// <param name="errorHandler">Агент для обработки ошибок.</param>
    /// <returns>Таймер.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Если таймаут меньше нуля.
    /// </exception>
    public static Timeout Start(int timeout, Func<Task> callback, IAgent<Exception> errorHandler)
    {
        if (timeout < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }

        // Declared before t so both lambdas capture the variable and see the Timer assigned below.
        Timer? timer = null;

        var t = new Timeout(() => timer?.Dispose());

        // Created stopped, then started with the timeout as due time and an Infinite period, so it
        // fires once; a timeout of 0 fires immediately.
        timer = new Timer(_ => Some(Unit.Default)
            .Where(_ => Interlocked.CompareExchange(ref t._isCompleted, 1, 0) == 0)
            .Tap(_ => timer!.Dispose())
            .Tap(_ => Prelude.TryCatch(callback).MatchError(errorHandler.Send)),
            null,
            System.Threading.Timeout.Infinite,
            System.Threading.Timeout.Infinite);

        timer.Change(timeout, System.Threading.Timeout.Infinite);

        return t;
    }
}
