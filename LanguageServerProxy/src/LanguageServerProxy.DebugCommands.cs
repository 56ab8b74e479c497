/*
 * Turns online-mode debug commands into requests to the language server process in
 * _languageServerProcess. Nothing is sent when there is no process or nothing to do. Multi-item
 * operations share one pattern: a Trigger counted to the number of items takes one signal per
 * response and runs the command's completion callback only after the last one. Variable writes and
 * multi-variable unforces first request a transaction and tag every per-variable request with the
 * returned id. Notifications go through a helper that tracks in-flight messages and renews the
 * cancellation source after a cancel.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using LanguageServerGateway.Contract;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Properties;
using System.Collections.Concurrent;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy : BaseReplyAgent<ILanguageServerMessage>, ISyncAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Sends a create-transaction request for the session. Once HandleCreateTransactionResponse
    /// yields the transaction id, it builds a Trigger counted to PreparedData.Length that invokes
    /// OnWritten. It then sends one write-value request per item, carrying its value, fix, frame id
    /// and that transaction id. Each item's identifier is read from _variableIdentifiers by its
    /// VariableHash. Each response signals the trigger, so with three items OnWritten runs after
    /// the third response, never earlier. An empty PreparedData sends nothing and never calls
    /// OnWritten.
    /// </summary>
    private Task Handle
    (
        WriteOnlineVariableValues writeData
    )
        => _languageServerProcess
            .Where(_ => !writeData.PreparedData.IsEmpty)
            .Tap(process
                => SendRequest
                (
                    process,
                    CreateTransactionMethodName,
                    new SessionParameters(writeData.SessionId),
                    HandleResponse
                    (
                        HandleCreateTransactionResponse
                        (
                            writeData.SessionId,
                            transactionId =>
                                TaskEx.Then(Task.CompletedTask,
                                        () => Trigger.CreateByCount(writeData.PreparedData.Length,
                                            () => writeData.OnWritten.Invoke()))
                                    .Then(trigger =>
                                        writeData
                                            .PreparedData
                                            .ForEach(data =>
                                                Some(_variableIdentifiers[data.VariableHash])
                                                    .Tap(identifier
                                                        => SendRequest
                                                        (
                                                            process,
                                                            WriteValueMethodName,
                                                            new WriteValueParameters
                                                            (
                                                                writeData.SessionId,
                                                                identifier,
                                                                data.Value,
                                                                data.Fix,
                                                                true,
                                                                null,
                                                                false,
                                                                TryGetFrameIdBy(identifier.TextDocumentIdentifier.Uri),
                                                                transactionId
                                                            ),
                                                            HandleResponse(_ => trigger.Signal())
                                                        ))))
                        )
                    )
                ));

    /// <summary>
    /// With more than one hash, takes the same transaction-and-trigger path as writes: it sends
    /// write-value requests with null value and fix, and runs OnUnforced after the last response.
    /// With exactly one hash, no transaction is created: one request goes out with a null
    /// transaction id, and OnUnforced runs on its response. The single branch is reached only when
    /// the array has length one, so SingleOrDefault returns that element and the throw fires only
    /// for a null hash. An empty array sends nothing and never calls OnUnforced.
    /// </summary>
    private Task Handle
    (
        UnforceOnlineVariables unforceVariables
    )
        => _languageServerProcess
            .Where(_ => !unforceVariables.VariableHashes.IsEmpty)
            .Tap(process
                => unforceVariables.VariableHashes.Length > 1
                    ? SendRequest
                    (
                        process,
                        CreateTransactionMethodName,
                        new SessionParameters(unforceVariables.SessionId),
                        HandleResponse
                        (
                            HandleCreateTransactionResponse
                            (
                                unforceVariables.SessionId,
                                transactionId =>
                                    TaskEx.Then(Task.CompletedTask,
                                            () => Trigger.CreateByCount(unforceVariables.VariableHashes.Length,
                                                () => unforceVariables.OnUnforced.Invoke()))
                                        .Then(trigger =>
                                            unforceVariables
                                                .VariableHashes
                                                .ForEach(hash =>
                                                    Some(_variableIdentifiers[hash])
                                                        .Tap(identifier
                                                            => SendRequest
                                                            (
                                                                process,
                                                                WriteValueMethodName,
                                                                new WriteValueParameters
                                                                (
                                                                    unforceVariables.SessionId,
                                                                    identifier,
                                                                    null,
                                                                    null,
                                                                    true,
                                                                    true,
                                                                    null,
                                                                    TryGetFrameIdBy(identifier.TextDocumentIdentifier.Uri),
                                                                    transactionId
                                                                ),
                                                                HandleResponse(_ => trigger.Signal())
                                                            ))))
                            )
                        )
                    )
                    : Some(_variableIdentifiers[unforceVariables.VariableHashes.SingleOrDefault()
                            ?? throw new InvalidOperationException()])
                        .Tap(identifier
                            => SendRequest
                            (
                                process,
                                WriteValueMethodName,
                                new WriteValueParameters
                                (
                                    unforceVariables.SessionId,
                                    identifier,
                                    null,
                                    null,
                                    true,
                                    true,
                                    null,
                                    TryGetFrameIdBy(identifier.TextDocumentIdentifier.Uri),
                                    null
                                ),
                                HandleResponse(_ => unforceVariables.OnUnforced.Invoke())
                            )));

    /// <summary>
    /// _breakpoints and _breakpointIds are parallel lists, so an index found in one selects the
    /// server id in the other. For each parameter, it finds the first breakpoint matching file name
    /// (ordinal), line and offset, and adds that index to a concurrent bag. It then sends a clear
    /// request for the id at that index, and each response signals the shared trigger or its error
    /// path. Once the trigger completes, OnSuccess is awaited and both lists are then filtered by
    /// the collected indexes. For example, clearing indexes 1 and 2 from [A,B,C] with ids [1,2,3]
    /// leaves [A] and [1]. The failure callback runs OnFailure and does not touch either list. With
    /// no process or no parameters, OnSuccess is invoked at once.
    /// </summary>
    private Task Handle
    (
        RemoveBreakpointsCommand command
    )
        => _languageServerProcess
            .Where(_ => !command.Parameters.IsEmpty)
            .Map(static process => (process, indexes: new ConcurrentBag<int>()))
            .Map(tuple => (tuple.process, tuple.indexes, trigger: Trigger
                .CreateByCount(command.Parameters.Length,
                    () => ((Command)command)
                        .OnSuccess
                        .Invoke()
                        .Then(() => _breakpoints = [.. _breakpoints.Where((_, index) => !tuple.indexes.Contains(index))])
                        .Then(() => _breakpointIds = [.. _breakpointIds.Where((_, index) => !tuple.indexes.Contains(index))]),
                    () => ((Command)command).OnFailure.Invoke())))
            .Match
            (
                tuple => tuple
                    .Apply<ILanguageServerProcess, ConcurrentBag<int>, Trigger, Task>
                    ((process, indexes, trigger)
                        => command
                            .Parameters
                            .ForEach(parameter
                                => _breakpoints
                                    .FirstOrDefault(b => string.Equals(b.FileName, parameter.FileName, StringComparison.Ordinal)
                                        && b.LineNumber == parameter.LineNumber
                                        && b.Offset == parameter.Offset)
                                    .AsOption()
                                    .Map(breakpointSpec => _breakpoints.IndexOf(breakpointSpec))
                                    .Tap(indexes.Add)
                                    .Match(index
                                        => SendRequest
                                        (
                                            process,
                                            "debug/breakpoint/clear",
                                            new ClearBreakpointParameters(command.SessionId)
                                            {
                                                BreakpointId = _breakpointIds[index]
                                            },
                                            HandleResponse(_ => trigger.Signal(), trigger.SignalError)
                                        ),
                                        () => trigger.Signal()))),
                () => ((Command)command).OnSuccess.Invoke()
            );

    /// <summary>
    /// Sends one notification on the current cancellation token and runs onSuccess after the send
    /// completes. Because onSuccess runs inside the guarded call, an exception it throws takes the
    /// same error path as a failed send. The error path logs an OperationCanceledException as a
    /// dropped notification, named by the message method, and then runs onFailure when one is
    /// given.
    /// </summary>
    private async Task CommonInvoker
    (
        ILanguageServerProcess      process,
        NotificationMessage         msg,
        Option<Func<Task>>          onSuccess,
        Option<Func<Task>>          onFailure
    )
    {
        // Records the message as in flight before sending. The interlocked update is used because
        // other calls may change the same list at the same time, and the static lambda takes the
        // message as an argument instead of capturing it.
        FListInterlocked.Update(ref _notifyMessages, static (list, item) => list.AddFirst(item), msg);

        await TryCatch(() => process.SendMessage(msg, _cts.Token)
                .Then(() => onSuccess.Tap(func => func())))
            .MatchError
            (
                ex => ex
                    .AsOption<OperationCanceledException>()
                    .Tap(_ => _logAgent.Send(new LogMessage(Resources.LS_NotificationDropped, msg.Method)))
                    .Then(() => onFailure.Tap(func => func()))
            );

        // Removes the message after the send succeeded, failed or was cancelled, since the error
        // branch has already handled any exception.
        FListInterlocked.Update(ref _notifyMessages, static (list, item) => list.Remove(item), msg);

        // A source that has not been cancelled is kept for later sends.
        var cts = _cts;
        if (cts.IsCancellationRequested is false)
            return;

        // A cancelled token source stays cancelled, so it is disposed and replaced. Otherwise
        // every later send would start with a cancelled token.
        if (ReferenceEquals(Interlocked.CompareExchange(ref _cts, new CancellationTokenSource(), cts), cts))
            cts.Dispose();
    }
}

/// <summary>
/// Holds what is needed to finish a request: its Id, the Handle callback that receives the
/// ResponseMessage, and, as an ITimeToLive item, a Deadline with an OnExpired callback.
/// </summary>
internal readonly struct PendingRequest(
    int                                                                Id,
    Func<ResponseMessage, Task>                                        handle,
    long                                                               deadline,
    Func<Task>                                                         onExpired) : ITimeToLive
{
    public int Id { get; } = Id;

    /// <summary>
    /// Takes the response message for this request and returns the task that processes it.
    /// </summary>
    public Func<ResponseMessage, Task> Handle { get; } = handle;

    /// <summary>
    /// The unit of Deadline is set by whoever creates the request.
    /// </summary>
    public long Deadline { get; } = deadline;

    /// <summary>
    /// Callback run for a request whose deadline passes, instead of Handle.
    /// </summary>
    public Func<Task> OnExpired { get; } = onExpired;
}
