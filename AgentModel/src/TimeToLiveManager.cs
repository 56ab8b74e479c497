/*
 * Scans messages supplied by a delegate on each tick of the time provider and calls OnExpired on
 * those whose Deadline has reached the provider's Now. Start builds an instance whose constructor
 * registers the scan with the provider, and the caller keeps no reference to it. Any exception
 * during a scan is sent to the error agent.
 */
using System;
using System.Threading.Tasks;
using FunctionalProgramming;

using AgentModel.Contract;

namespace AgentModel;

public sealed class TimeToLiveManager<TMessage>
    where TMessage : Implementations.ITimeToLive
{
    private readonly IAgent<Exception> _errorHandler;

    private readonly Func<Task<FList<TMessage>>> _getMessages;

    private readonly ITimeProvider _timeProvider;

    /// <summary>
    /// Конструктор для <see cref="TimeToLiveManager{TMessage}"/>.
    /// </summary>
    /// <param name="errorHandler">Агент для обработки ошибок.</param>
    /// <param name="getMessages">Делегат для получения сообщений.</param>
    /// <param name="timeProvider">Провайдер времени.</param>
    private TimeToLiveManager(IAgent<Exception> errorHandler, Func<Task<FList<TMessage>>> getMessages, ITimeProvider timeProvider)
    {
        _errorHandler = errorHandler;

        _getMessages = getMessages;

        _timeProvider = timeProvider;

        // Every tick of the provider calls the scan again; the registration is never removed.
        timeProvider.StartTimer(ScanToFindExpiredTtlMessages);
    }

    /// <summary>
    /// Запустить <see cref="TimeToLiveManager{TMessage}"/>.
    /// </summary>
    /// <param name="errorHandler">Агент для обработки ошибок.</param>
    /// <param name="getMessages">Делегат для получения сообщений.</param>
    /// <param name="timeProvider">Провайдер времени.</param>
    public static void Start(IAgent<Exception> errorHandler, Func<Task<FList<TMessage>>> getMessages, ITimeProvider timeProvider)
    {
        // The instance stays reachable through the callback the provider stores.
        new TimeToLiveManager<TMessage>(errorHandler, getMessages, timeProvider);
    }

    /// <summary>
    /// Сканирует приходящие сообщения в поисках устаревших сообщений.
    /// </summary>
    private async void ScanToFindExpiredTtlMessages()
    {
        // The async void scan is not awaited by the timer, so all scan errors are caught here
        // instead.
        try
        {
            var messages = await _getMessages();

            // An empty list ends this tick without any checks.
            if (messages.IsEmpty)
            {
                return;
            }

            foreach (var msg in messages)
            {
                var timeToLiveMessage = (Implementations.ITimeToLive)msg!;

                // Expiry is inclusive: with a Deadline of 5000 and Now at 5000 the message
                // expires, while at 4999 it does not.
                if (timeToLiveMessage.Deadline <= _timeProvider.Now)
                {
                    // Handlers run one after another; an exception stops the rest of this scan and
                    // goes to the error agent.
                    await timeToLiveMessage.OnExpired();
                }
            }
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
        }
    }
}
