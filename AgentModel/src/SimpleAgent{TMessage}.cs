/*
 * Typed one-way agent built on an ActionBlock. Send awaits acceptance and Post enqueues without
 * waiting; both throw AgentWasStoppedException when the block declines. Each message first goes
 * through the workload logging check and then to handle. Failures complete a CompletionHeader and
 * go either to the error callback or into the stop task. Stop completes the block and translates
 * its final state into the task inside StopWaiting.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages;
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentModel;

/// <summary>
/// Простой агент. Использует неограниченный буфер сообщений.
/// При возникновении необработанного исключения или вышеперечисленной ошибки в месте вызова метода <see cref="Send"/>
/// не будет сгенерирована ошибка. Полностью асинхронный.
/// </summary>
/// <typeparam name="TMessage">Тип получаемых входящих сообщений.</typeparam>
public class SimpleAgent<TMessage> : IAgent<TMessage>, ISyncAgent<TMessage>
{
    /// <summary>
    /// The block that holds and processes messages in order, one at a time unless options say
    /// otherwise.
    /// </summary>
    private readonly ActionBlock<TMessage> _actionBlock;

    /// <summary>
    /// Source of the StopWaiting task; it is set by Stop's continuations, or faulted early by the
    /// handler.
    /// </summary>
    private readonly TaskCompletionSource _tcs;

    /// <summary>
    /// Queue length recorded at the last workload log entry, and touched only from the block's
    /// handler.
    /// </summary>
    private int _mailboxWorkload;

    public string Name { get; }

    /// <summary>
    /// Посыает сообщение агенту.
    /// </summary>
    /// <param name="message">Сообщение.</param>
    /// <returns>Задача отправки сообщения агенту.</returns>
    public async Task Send(TMessage message)
    {
        if (!await _actionBlock.SendAsync(message))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    /// <summary>
    /// Post never waits: besides a completed block, a full bounded buffer set through options also
    /// makes it return false and throw here.
    /// </summary>
    public void Post(TMessage message)
    {
        if (!_actionBlock.Post(message))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    public StopWaiting Stop()
    {
        _actionBlock.Complete();

        // The three continuations are mutually exclusive, and TrySet keeps an earlier handler
        // fault in place.
        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetResult(), TaskContinuationOptions.OnlyOnRanToCompletion);

        _actionBlock.Completion.ContinueWith(t => _tcs.TrySetException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetCanceled(), TaskContinuationOptions.OnlyOnCanceled);

        return new StopWaiting(_tcs.Task);
    }

    internal SimpleAgent(
        string name,
        Func<TMessage, Task> handle,
        ExecutionDataflowBlockOptions options,
        Func<Exception, Task>? unhandledErrorCallback,
        Func<LogMessage, Task>? writeLogMessage)
    {
        Name = name;

        _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        var specification = new MailboxWorkloadSpecification(100);

        _actionBlock = new ActionBlock<TMessage>(
            async msg =>
            {
                try
                {
                    if (writeLogMessage != null)
                    {
                        // Current queue length together with the last logged length, so the log is
                        // written only when the specification accepts the change.
                        var workload = new MailboxWorkload(_actionBlock.InputCount, _mailboxWorkload);

                        if (specification.IsSatisfied(workload))
                        {
                            await writeLogMessage(new LogMessage(Properties.Resources.MailboxWorkloadMessage, name, workload.CurrentInputQueueCount));

                            // Records the logged count so later messages are measured against it.
                            _mailboxWorkload = workload.CurrentInputQueueCount;
                        }
                    }

                    await handle(msg);
                }
                catch (Exception exception)
                {
                    // The header of a failed message carrying a CompletionHeader is still
                    // completed.
                    if (msg is Message<CompletionHeader> message)
                    {
                        message.Header.Complete();
                    }

                    if (unhandledErrorCallback != null)
                    {
                        var ev = unhandledErrorCallback(exception);

                        // A fault in the callback's own task is written as LogError if logging is
                        // configured; the handler never rethrows, so processing continues.
                        await ev.ContinueWith(t => t.IsFaulted ? writeLogMessage?.Invoke(new LogError(t.Exception!.InnerException!)) ?? Task.CompletedTask
                                                    : Task.CompletedTask).Unwrap();
                    }
                    else
                    {
                        // Without a callback, the first error faults the stop task and Stop's
                        // continuations can no longer change it.
                        _tcs.TrySetException(exception);
                    }
                }
            },
            options);
    }
}
