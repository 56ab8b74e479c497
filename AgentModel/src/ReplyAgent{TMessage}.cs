/*
 * Runs each message through an ActionBlock that pairs it with an optional reply source. Send
 * queues the message with no reply, while Ask queues it with a fresh TaskCompletionSource and
 * awaits the object that handleAsk produces. Inside the block a message is first checked for
 * mailbox workload logging, then dispatched to handleAsk or handle. On failure it faults the
 * reply, completes a CompletionHeader, and routes the exception to the error callback or to the
 * stop task. Stop completes the block and maps the block's final state onto the task wrapped in
 * StopWaiting.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages;
using System;
using System.Collections.Immutable;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentModel;

internal class ReplyAgent<TMessage> : IReplyAgent<TMessage>
{
    /// <summary>
    /// A null reply source marks a Send and a non-null one marks an Ask; the handler completes that
    /// source with the result or the exception.
    /// </summary>
    private readonly ActionBlock<(TMessage message, TaskCompletionSource<object?>?)> _actionBlock;

    /// <summary>
    /// Backs the StopWaiting returned by Stop, and the handler also faults it directly when there
    /// is no error callback.
    /// </summary>
    private readonly TaskCompletionSource _tcs;

    /// <summary>
    /// Queue count at the last workload log, read and written only inside the block's handler,
    /// which is where the next check compares against it.
    /// </summary>
    private int _mailboxWorkload;

    public string Name { get; }

    public async Task Send(TMessage message)
    {
        // SendAsync yields false once the block declines messages, for example after Stop has
        // called Complete.
        if (!await _actionBlock.SendAsync((message, null)))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }
    }

    public async Task<TResult> Ask<TResult>(TMessage message)
    {
        // RunContinuationsAsynchronously keeps the Ask caller's continuation from running inline
        // on the block's worker when the handler sets the result.
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);

        if (!await _actionBlock.SendAsync((message, tcs)))
        {
            throw new AgentWasStoppedException(string.Format(Properties.Resources.AgentWasStopped, Name, message));
        }

        // The cast to TResult happens on the caller's side, after handleAsk's object result or
        // exception arrives through tcs.
        return (TResult)await tcs.Task;
    }

    public StopWaiting Stop()
    {
        // Complete refuses new messages, but items already queued are still processed before
        // Completion finishes.
        _actionBlock.Complete();

        // Exactly one of these three continuations runs; TrySet makes them no-ops if the handler
        // has already faulted _tcs.
        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetResult(), TaskContinuationOptions.OnlyOnRanToCompletion);

        _actionBlock.Completion.ContinueWith(t => _tcs.TrySetException(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        _actionBlock.Completion.ContinueWith(_ => _tcs.TrySetCanceled(), TaskContinuationOptions.OnlyOnCanceled);

        return new StopWaiting(_tcs.Task);
    }

    internal ReplyAgent(
        string name,
        Func<TMessage, Task> handle,
        Func<TMessage, Task<object?>> handleAsk,
        ExecutionDataflowBlockOptions options,
        Func<Exception, Task>? unhandledErrorCallback,
        Func<LogMessage, Task>? writeLogMessage)
    {
        Name = name;

        _tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

        var specification = new MailboxWorkloadSpecification(100);

        _actionBlock = new ActionBlock<(TMessage,TaskCompletionSource<object?>?)>(
            async message =>
                {
                    var (msg, reply) = message;

                    try
                    {
                        if (writeLogMessage != null)
                        {
                            // Pairs the current input queue length with the count logged last
                            // time, for the specification to judge.
                            var workload = new MailboxWorkload(_actionBlock.InputCount, _mailboxWorkload);

                            if (specification.IsSatisfied(workload))
                            {
                                await writeLogMessage(new LogMessage(Properties.Resources.MailboxWorkloadMessage, name, workload.CurrentInputQueueCount));

                                _mailboxWorkload = workload.CurrentInputQueueCount;
                            }
                        }

                        if (reply != null)
                        {
                            var result = await handleAsk(msg!);
                            reply.TrySetResult(result);
                        }
                        else
                        {
                            await handle(msg!);
                        }
                    }
                    catch (Exception exception)
                    {
                        // Faults the Ask caller's task so its await ends with the handler's
                        // exception.
                        reply?.TrySetException(exception);

                        // A failed message that carries a CompletionHeader still has its header
                        // completed.
                        if (msg is Message<CompletionHeader> completionMessage)
                        {
                            completionMessage.Header.Complete();
                        }

                        if (unhandledErrorCallback != null)
                        {
                            var ev = unhandledErrorCallback(exception);

                            // If the error callback's task faults, its inner exception is logged
                            // as LogError when a log writer exists, and otherwise dropped; nothing
                            // is rethrown, so the block keeps processing.
                            await ev.ContinueWith(t => t.IsFaulted ? writeLogMessage?.Invoke(new LogError(t.Exception!.InnerException!)) ?? Task.CompletedTask
                                                        : Task.CompletedTask).Unwrap();
                        }
                        else
                        {
                            // With no callback, the stop task is faulted at once, while the block
                            // itself goes on running later messages.
                            _tcs.TrySetException(exception);
                        }
                    }
                },
            options);
    }
}
