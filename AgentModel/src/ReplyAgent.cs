/*
 * Untyped counterpart of ReplyAgent<TMessage>, accepting any object. Send queues a message with no
 * reply, Ask queues it with a reply source and awaits what handleAsk returns. Each message is
 * checked for mailbox workload, then handled. A failure faults the reply, completes a
 * CompletionHeader and goes to the error callback, or faults the stop task. Stop completes the
 * block and exposes its outcome through StopWaiting.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages;
using System.Threading.Tasks.Dataflow;

namespace AgentModel;

internal class ReplyAgent : IReplyAgent
{
    /// <summary>
    /// A null reply source marks a Send, a non-null one an Ask.
    /// </summary>
    private readonly ActionBlock<(object message, TaskCompletionSource<object?>?)> _actionBlock;

    private readonly TaskCompletionSource _tcs;

    private int _mailboxWorkload;

    public string Name { get; }

    public async Task Send(object message)
    {
        if (!await _actionBlock.SendAsync((message, null)))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    public async Task<TResult> Ask<TResult>(object message)
    {
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);

        if (!await _actionBlock.SendAsync((message, tcs)))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }

        return (TResult)await tcs.Task;
    }

    public StopWaiting Stop()
    {
        _actionBlock.Complete();

        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetResult(), TaskContinuationOptions.OnlyOnRanToCompletion);

        _actionBlock.Completion.ContinueWith(t => _tcs.TrySetException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetCanceled(), TaskContinuationOptions.OnlyOnCanceled);

        return new StopWaiting(_tcs.Task);
    }

    internal ReplyAgent(
        string name,
        Func<object, Task> handle,
        Func<object, Task<object?>> handleAsk,
        ExecutionDataflowBlockOptions options,
        Func<Exception, Task>? unhandledErrorCallback,
        Func<LogMessage, Task>? writeLogMessage)
    {
        Name = name;

        _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        var specification = new MailboxWorkloadSpecification(100);

        _actionBlock = new ActionBlock<(object, TaskCompletionSource<object?>?)>(
            async message =>
            {
                var (msg, reply) = message;

                try
                {
                    if (writeLogMessage != null)
                    {
                        var workload = new MailboxWorkload(_actionBlock.InputCount, _mailboxWorkload);

                        if (specification.IsSatisfied(workload))
                        {
                            await writeLogMessage(new LogMessage(Properties.Resources.MailboxWorkloadMessage, name, workload.CurrentInputQueueCount));

                            _mailboxWorkload = workload.CurrentInputQueueCount;
                        }
                    }

                    if (reply != null)
                    {
                        reply.TrySetResult(await handleAsk(msg));
                    }
                    else
                    {
                        await handle(msg);
                    }
                }
                catch (Exception exception)
                {
                    reply?.TrySetException(exception);

                    if (msg is Message<CompletionHeader> completionMessage)
                    {
                        completionMessage.Header.Complete();
                    }

                    if (unhandledErrorCallback != null)
                    {
                        // A fault of the callback itself is logged, never rethrown.
                        await unhandledErrorCallback(exception).ContinueWith(t => t.IsFaulted ? writeLogMessage?.Invoke(new LogError(t.Exception!.InnerException!)) ?? Task.CompletedTask
                                                    : Task.CompletedTask).Unwrap();
                    }
                    else
                    {
                        _tcs.TrySetException(exception);
                    }
                }
            },
            options);
    }
}
