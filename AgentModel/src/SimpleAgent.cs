/*
 * Untyped counterpart of the generic agent, accepting any object. Messages are queued in an
 * ActionBlock, either awaited through Send or posted synchronously through Post. Each message is
 * checked for mailbox workload, then handled. Exceptions complete a CompletionHeader and go to the
 * error callback, or fault the stop task. Stop completes the block and exposes its outcome through
 * StopWaiting.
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
/// При возникновении необрабатываемого исключения или в месте вызова метода <see cref="Send"/>
/// не будет сгенерирована ошибка. Полностью асинхронный.
/// </summary>
internal class SimpleAgent : IAgent, ISyncAgent
{
    private readonly ActionBlock<object> _actionBlock;

    /// <summary>
    /// Completed by Stop's continuations, or faulted directly by the handler when no error callback
    /// exists.
    /// </summary>
    private readonly TaskCompletionSource _tcs;

    /// <summary>
    /// Last logged queue count, used as the baseline for the next workload check.
    /// </summary>
    private int _mailboxWorkload;

    public string Name { get; }

    public async Task Send(object message)
    {
        // A false result means the block declined the object, such as after Complete.
        if (!await _actionBlock.SendAsync(message))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    public void Post(object message)
    {
        // Post returns at once; a declined or postponed message makes it false, which throws here.
        if (!_actionBlock.Post(message))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    public StopWaiting Stop()
    {
        _actionBlock.Complete();

        // Only the continuation that matches Completion's final state runs; TrySet leaves an
        // earlier fault untouched.
        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetResult(), TaskContinuationOptions.OnlyOnRanToCompletion);

        _actionBlock.Completion.ContinueWith(t => _tcs.TrySetException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetCanceled(), TaskContinuationOptions.OnlyOnCanceled);

        return new StopWaiting(_tcs.Task);
    }

    internal SimpleAgent(
        string name,
        Func<object, Task> handle,
        ExecutionDataflowBlockOptions options,
        Func<Exception, Task>? unhandledErrorCallback,
        Func<LogMessage, Task>? writeLogMessage)
    {
        Name = name;

        _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        var specification = new MailboxWorkloadSpecification(100);

        _actionBlock = new ActionBlock<object>(
            async msg =>
            {
                try
                {
                    if (writeLogMessage != null)
                    {
                        // The workload joins the block's current InputCount with the previously
                        // logged count.
                        var workload = new MailboxWorkload(_actionBlock.InputCount, _mailboxWorkload);

                        if (specification.IsSatisfied(workload))
                        {
                            await writeLogMessage(new LogMessage(Properties.Resources.MailboxWorkloadMessage, name, workload.CurrentInputQueueCount));

                            _mailboxWorkload = workload.CurrentInputQueueCount;
                        }
                    }

                    await handle(msg);
                }
                catch (Exception exception)
                {
                    // A failing Message with a CompletionHeader has its header completed
                    // regardless.
                    if (msg is Message<CompletionHeader> message)
                    {
                        message.Header.Complete();
                    }

                    if (unhandledErrorCallback != null)
                    {
                        var ev = unhandledErrorCallback(exception);

                        // Errors raised by the callback's task are logged as LogError when
                        // possible; the handler swallows them, so the block stays alive.
                        await ev.ContinueWith(t => t.IsFaulted ? writeLogMessage?.Invoke(new LogError(t.Exception!.InnerException!)) ?? Task.CompletedTask
                                                    : Task.CompletedTask).Unwrap();
                    }
                    else
                    {
                        // With no callback, the exception becomes the stop task's fault
                        // immediately.
                        _tcs.TrySetException(exception);
                    }
                }
            },
            options);
    }
}
