/*
 * Turns each online-debugging command into a JSON request to the running language server process,
 * and turns the reply back into the command's callbacks. Every Handle method first requires a
 * started process and throws InvalidOperationException when there is none. It then calls
 * SendRequest with a method name, parameters, a reply handler built by one of the factory methods
 * and a timeout. Listing defined or child variables fills _variableIdentifiers, which maps each
 * variable hash to the server's value identifier. Reading, verifying and writing later resolve
 * hashes through that map, so a hash must have been listed before it is used. Closing a session
 * clears the breakpoint and suspension state.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.Diagnostic;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Messages.Responses.Diagnostics;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

using BreakpointsInProgram = ImmutableArray<BreakpointParameters>;

internal partial class LanguageServerProxy : BaseReplyAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Builds a reply handler that deserializes Diagnostics, converts each message with
    /// Translator.ToNew and passes the resulting DiagnosticResponse to the callback; when the reply
    /// does not deserialize, the callback is not invoked.
    /// </summary>
    private static Func<object, Task> HandleDiagnosticResponse(Func<DiagnosticResponse, Task> onDiagnosticsReceivedCallback)
    {
        return result
            => Deserialize<Diagnostics>(result)
                .Map(diagnostics => new DiagnosticResponse
                {
                    DiagnosticMessages = ImmutableCollectionsMarshal.AsImmutableArray(diagnostics.Messages.Select(Translator.ToNew).ToArray())
                })
                .Tap(onDiagnosticsReceivedCallback)
                .Ignore();
    }

    /// <summary>
    /// Builds the device URI from the connection point; c.OnFailure is handed both to
    /// HandleResponse and, as the last argument, to SendRequest itself.
    /// </summary>
    private Task Handle(ConnectToOnlineSession c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Tap(process => SendRequest(
                    process,
                    "debug/session/connect",
                    new ConnectDebugSessionParameters(CreateUriDevice(c.ConnectionPoint), c.DeviceSessionId),
                    HandleResponse(HandleConnectToOnlineSessionResponse(
                            c.OnSuccess,
                            c.OnFailure,
                            c.CanSuspendAtProject,
                            c.CanSuspendAtLibrary,
                            c.CanSuspendAtUnavailableSources),
                        c.OnFailure),
                    timeoutMilliseconds: 20_000,
                    c.OnFailure))
            .Ignore();

    private Func<object, Task> HandleConnectToOnlineSessionResponse(
        Func<int, Task> onConnected,
        Func<Task> onFailure,
        bool canBreakInProjectCode,
        bool canBreakInLibraryCode,
        bool canBreakInUnknownCode)
    {
        return result
            => Deserialize<ApiResponse<ConnectDebugSessionResponse>>(result)
                .MapValue(r => r.Data)
                .MatchTask(async response =>
                    {
                        // A reply can arrive and still name failure sources; any non-empty text
                        // counts as a failed connection, so OnFailure runs and the session id is
                        // never reported.
                        var failureSources = response.FailureSourcesToString();
                        if (!string.IsNullOrEmpty(failureSources))
                        {
                            await onFailure.Invoke();
                            return;
                        }
        
                        // Only a reply without failure sources reaches here, and the caller learns
                        // the server's session id, which later commands pass back as c.SessionId.
                        await onConnected(response.SessionId);
                    },
                    onFailure);
    }

    /// <summary>
    /// Unlike the other requests, no failure callback is passed to HandleResponse here.
    /// </summary>
    private Task Handle(DisconnectFromOnlineSession c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Tap(process => SendRequest(
                    process,
                    "debug/session/close",
                    new CloseDebugSessionParameters(c.SessionId),
                    HandleResponse(HandleCloseSessionRequestResponse(c.OnDisconnected)),
                    timeoutMilliseconds: 20_000))
            .Ignore();
    
    /// <summary>
    /// The reply content is ignored. The caller's callback runs first, and only after its task
    /// completes are breakpoint ids, breakpoints, the suspended thread and possible locations
    /// reset, so the next session starts without leftover state.
    /// </summary>
    private Func<object, Task> HandleCloseSessionRequestResponse(Func<Task> callback)
        => _ => callback()
            .Then(() => _breakpointIds = ImmutableArray<int>.Empty)
            .Then(() => _breakpoints = BreakpointsInProgram.Empty)
            .Then(() => _suspendedThread = None)
            .Then(() => _possibleLocations = new());

    private Task Handle(RequestForceVariables c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Tap(process => SendRequest(
                    process,
                    "debug/value/listFixed",
                    new FixValuesParameters(c.SessionId, null),
                    HandleResponse(HandleFixValuesResponse(c.OnSuccess), c.OnFailure),
                    timeoutMilliseconds: 20_000))
            .Ignore();

    /// <summary>
    /// Reduces the reply to the hashes of its items, in reply order; the callback receives only
    /// hashes, not values or identifiers.
    /// </summary>
    private static Func<object, Task> HandleFixValuesResponse(Func<ImmutableArray<string>, Task> callback)
        => result
            => Deserialize<VariablesResponse>(result)
                .Map(variablesResponse => variablesResponse.Items.Select(v => v.Hash).ToImmutableArray())
                .Tap(callback);

    /// <summary>
    /// Resolves the file name to a document URI once and uses it both as the document to list and
    /// to look up a stack frame id for that document.
    /// </summary>
    private Task Handle(RequestRootOnlineVariables c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, uri: _createFileUri(c.FileName)))
            .Tap(tuple => SendRequest(
                    tuple.process,
                    "debug/value/listDefined",
                    new ListDefinedValuesParameters(
                        c.SessionId,
                        new TextDocumentIdentifier { Uri = tuple.uri },
                        range: null,
                        TryGetFrameIdBy(tuple.uri)),
                    HandleResponse(HandleListDefinedValuesParametersResponse(c.OnSuccess), c.OnFailure),
                    timeoutMilliseconds: 20_000))
            .Ignore();

    /// <summary>
    /// Each item's value identifier is stored under its hash before the callback runs, because
    /// later read, children and write commands look hashes up in this map; a hash listed again
    /// overwrites its earlier entry.
    /// </summary>
    private Func<object, Task> HandleListDefinedValuesParametersResponse(
        Func<ImmutableArray<VariableItem>, Task> onVariablesReceived)
        => result
            => Deserialize<VariablesResponse>(result)
                .Map(variablesResponse => variablesResponse.Items)
                .Tap(variables => variables
                    .ForEach(v => _variableIdentifiers[v.Hash] = v.ValueIdentifier))
                .Tap(variables => onVariablesReceived(ImmutableCollectionsMarshal.AsImmutableArray(variables.Select(Translator.From).ToArray())))
                .Ignore();

    /// <summary>
    /// An empty hash list sends nothing at all, so no callback runs. Otherwise one transaction is
    /// created first, and every read is tagged with its transaction id.
    /// </summary>
    private Task Handle(RequestOnlineVariableValues c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Where(_ => c.VariableHashes.Length > 0)
            .Tap(process => SendRequest(
                process,
                CreateTransactionMethodName,
                new SessionParameters(c.SessionId),
                HandleResponse(HandleCreateTransactionResponse(c.SessionId,
                        transactionId => c.VariableHashes.ForEach(hash =>
                        {
                            // One read request per hash, each with a 2-second timeout instead of
                            // 20; each reply goes to OnSuccess on its own, so three hashes give
                            // three requests and up to three callbacks.
                            var identifier = Some(_variableIdentifiers[hash]);
                            return identifier.Tap(identifier => SendRequest(process, "debug/value/read",
                                new ReadValueParameters(c.SessionId, identifier, TryGetFrameIdBy(identifier.TextDocumentIdentifier.Uri), transactionId),
                                HandleResponse(HandleReadValueResponse(c.OnSuccess), c.OnFailure),
                                timeoutMilliseconds: 2_000,
                                c.OnFailure));
                        }),
                    Overflow.Tear)),
                timeoutMilliseconds: 20_000))
            .Ignore();

    /// <summary>
    /// Converts the single value item of a read reply with Translator.From; a reply that does not
    /// deserialize produces no callback.
    /// </summary>
    private static Func<object, Task> HandleReadValueResponse(Func<VariableItem, Task> onVariableValueReceived)
        => result
            => Deserialize<ReadValueResponse>(result)
                .Map(response => response.ValueItem)
                .Tap(item => onVariableValueReceived(Translator.From(item)))
                .Ignore();

    /// <summary>
    /// The owner hash must already be in _variableIdentifiers from a previous listing; its
    /// identifier's document URI also selects the stack frame id.
    /// </summary>
    private Task Handle(RequestChildrenVariables c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, valueIdentifier: _variableIdentifiers[c.OwnerVariableHash]))
            .Tap(tuple => SendRequest(
                    tuple.process,
                    "debug/value/children",
                    new ValueChildrenParameters(c.SessionId,
                        tuple.valueIdentifier,
                        groups: null,
                        frameId: TryGetFrameIdBy(tuple.valueIdentifier.TextDocumentIdentifier.Uri)),
                    HandleResponse(HandleChildrenVariablesRequest(c.OnSuccess), c.OnFailure),
                    timeoutMilliseconds: 20_000))
            .Ignore();

    /// <summary>
    /// Children are cached by hash just like defined variables, so a child can itself be expanded,
    /// read or written later.
    /// </summary>
    private Func<object, Task> HandleChildrenVariablesRequest(Func<ImmutableArray<VariableItem>, Task> callback)
        => result
            => Deserialize<ChildrenVariablesResponse>(result)
                .Map(response => response.Items)
                .Tap(variables => variables.ForEach(v => _variableIdentifiers[v.Hash] = v.ValueIdentifier))
                .Tap(variables => callback(ImmutableCollectionsMarshal.AsImmutableArray(variables.Select(Translator.From).ToArray())))
                .Ignore();

    /// <summary>
    /// Sends a write with Verify true and IsJustMyValue false; OnSuccess runs only once the reply
    /// deserializes as a WriteValueResponse.
    /// </summary>
    private Task Handle(VerifyOnlineVariableValueCommand c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, valueIdentifier: _variableIdentifiers[c.VariableHash]))
            .Tap(tuple => SendRequest(
                    tuple.process,
                    WriteValueMethodName,
                    new WriteValueParameters(c.SessionId, tuple.valueIdentifier, c.Value,
                        isForced: c.Fix,
                        isWriteImmediately: false,
                        clear: null,
                        validate: true,
                        frameId: TryGetFrameIdBy(tuple.valueIdentifier.TextDocumentIdentifier.Uri)),
                    HandleResponse(result => Deserialize<WriteValueResponse>(result)
                            .Tap(_ => c.OnSuccess())
                            .Ignore(),
                        c.OnFailure),
                    timeoutMilliseconds: 20_000))
            .Ignore();

    /// <summary>
    /// Same write method as verification but with Verify false and IsJustMyValue true, taking hash,
    /// value and fix flag from c.PreparedData.
    /// </summary>
    private Task Handle(WriteOnlineVariableValue c)
        => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, valueIdentifier: _variableIdentifiers[c.PreparedData.VariableHash]))
            .Tap(tuple => SendRequest(
                    tuple.process,
                    WriteValueMethodName,
                    new WriteValueParameters(c.SessionId, tuple.valueIdentifier, c.PreparedData.Value,
                        isForced: c.PreparedData.Fix,
                        isWriteImmediately: true,
                        clear: null,
                        validate: false,
                        frameId: TryGetFrameIdBy(tuple.valueIdentifier.TextDocumentIdentifier.Uri)),
                    HandleResponse(result => Deserialize<WriteValueResponse>(result)
                            .Tap(_ => c.OnSuccessfully()),
                        () => c.OnFailure()),
                    timeoutMilliseconds: 20_000))
            .Ignore();
}
