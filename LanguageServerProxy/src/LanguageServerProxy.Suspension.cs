/*
 * Sends debugger commands to a running language server process and tracks where a task is stopped.
 * Step-out and continue both go through ExecuteDebuggerCommandBy, which sends a resume request and
 * forgets the suspended thread once the success callback finishes, so a new suspension
 * notification must arrive before the next step. Each suspension notification publishes its
 * location on the message bus and then stores the thread. Every request is registered under an id
 * with a response handler and a deadline before it is sent, and an expired deadline posts a
 * message back to this agent. The class also builds document URIs from identifiers and turns
 * relative semantic-token data into absolute positions.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using FunctionalProgramming;
using LanguageServerProxy.Bus.Messages;
using LanguageServerProxy.Bus.Messages.Events;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.General;
using LanguageServerProxy.Messages.InlineDocument;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using MessageBus;
using static FunctionalProgramming.Prelude;
using RequestMessage = LanguageServerProxy.LanguageServerProtocol.RequestMessage;
using BreakpointLocation = LanguageServerProxy.LanguageServerProtocol.OnlineMode.BreakpointLocation;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy : BaseReplyAgent<ILanguageServerMessage>, ISyncAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Step-out resumes the suspended thread with several stop conditions: leaving the current top
    /// frame, or entering any of the given program files. It needs a running process and a stored
    /// suspended thread.
    /// </summary>
    private Task Handle(StepOutCommand c) =>
        _languageServerProcess.ThrowIfNone<InvalidOperationException>()
            .Map(process => (process, _suspendedThread.Unwrap()))
            .Tap(tuple => ExecuteDebuggerCommandBy(tuple.process, c.SessionId, tuple.Item2.ThreadId,
                ImmutableArray<SuspenseCondition>.Empty.Add(new SuspenseCondition
                {
                    Events = [SuspenseEvent.Leave],
                    FrameId = tuple.Item2.TopFrame.FrameId
                }).AddRange(c.ProgramFileNames.Select(fileName => new SuspenseCondition
                {
                    Events = [SuspenseEvent.Enter],
                    Identifier = new TextDocumentIdentifier { Uri = _createFileUri(fileName) }
                })),
                c.OnSuccess, c.OnFailure))
            .Ignore();

    /// <summary>
    /// Both a process and a suspended thread are required, or InvalidOperationException is thrown.
    /// Passing a null thread and null conditions resumes with no stop conditions.
    /// </summary>
    private Task Handle(ContinueExecutingCommand c) =>
        _languageServerProcess.ThrowIfNone<InvalidOperationException>()
            .Where(_ => !_suspendedThread.Equals(None))
            .ThrowIfNone<InvalidOperationException>()
            .Tap(process => ExecuteDebuggerCommandBy(process, c.SessionId, null, null, c.OnSuccess, c.OnFailure))
            .Ignore();
    
    /// <summary>
    /// The suspended thread is cleared only after onSuccess completes. The failure path leaves it
    /// set, so a failed resume can be retried.
    /// </summary>
    private Task ExecuteDebuggerCommandBy(
        ILanguageServerProcess process, 
        int sessionId, 
        int? threadId,
        ImmutableArray<SuspenseCondition>? conditions, 
        Func<Task>? onSuccess,
        Func<Task>? onFailure) =>
        SendRequest(process, "debug/exec/resume", 
            new ExecuteDebuggerCommandParameters(sessionId, threadId, conditions),
            HandleResponse(_ => onSuccess()
                .Then(() => _suspendedThread = None),
                onFailure));

    /// <summary>
    /// Builds the handler for a create-transaction reply. It reads the transaction id, runs the
    /// given operation with it, and then sends the commit for the same session and id. The commit's
    /// own reply is ignored.
    /// </summary>
    private Func<object, Task> HandleCreateTransactionResponse(int sessionId,
        Func<int, Task> transactionOperation, Overflow? overflow = null) =>
        result => _languageServerProcess.ThrowIfNone<InvalidOperationException>()
            .Tap(process => Deserialize<CreateTransactionResponse>(result)
                .Map(r => r.TransactionId)
                .Tap(transactionOperation)
                .Tap(transactionId => SendRequest(process, "debug/value/commitBatch",
                    new CommitTransactionParameters(sessionId, transactionId, overflow),
                    HandleResponse(_ => Task.CompletedTask)))
            );

    /// <summary>
    /// The stop location is published before the thread is stored. The URI is turned into a file
    /// path and the range is converted through Translator.
    /// </summary>
    private Task Handle(ThreadDidSuspendParameters parameters) =>
        _messageBus.Send(new DebuggerSuspendedEvent
            {
                FilePath = _createFilePath(parameters.Thread.TopFrame.Document.Uri),
                TaskName = parameters.Thread.Name,
                Range = Translator.To(parameters.Thread.TopFrame.Range)
            })
            .Then(() => _suspendedThread = parameters.Thread)
            .Ignore();

    /// <summary>
    /// A null result throws. Otherwise the result's string form is parsed as JSON, and a JSON null
    /// literal also throws.
    /// </summary>
    private static Option<TResult> Deserialize<TResult>(object? result) =>
        result.AsOption().ThrowIfNone<InvalidOperationException>().Map(r => r.ToString()).Map(r =>
            JsonSerializer.Deserialize<TResult>(r!) ?? throw new InvalidOperationException());

    private static TResult Deserialize<TResult>(JsonElement result) => 
        JsonSerializer.Deserialize<TResult>(result) ?? throw new InvalidOperationException();

    /// <summary>
    /// Each identifier kind maps to its own URI form, and any other kind throws
    /// NotSupportedException.
    /// </summary>
    private string CreateUri(DocumentIdentifier identifier) =>
        identifier switch
        {
            FileIdentifier id => _createFileUri(id.FileName),
            TextIdentifier id => CreateUriPath(id),
            InlineDocumentIdentifier id => _createPseudoDocumentUri(id.UniqueId),
            _ => throw new NotSupportedException()
        };

    /// <summary>
    /// A rooted path becomes its escaped file URI ("/tmp/a b.st" gives file:///tmp/a%20b.st, C:\a.st
    /// gives file:///C:/a.st), which CreateFilePath turns back into the same path.
    /// </summary>
    private static string CreateUriPath(string fileName) => Path.IsPathFullyQualified(fileName) ? new Uri(fileName).AbsoluteUri : $"file:///{fileName}";

    /// <summary>
    /// For example, ComponentId 7, ComponentName Pump and ChannelId 3 give
    /// altacomponent:/7/Pump/io_channels/3.
    /// </summary>
    private static string CreateUriPath(TextIdentifier textIdentifier) =>
        $"altacomponent:/{textIdentifier.ComponentId}/{textIdentifier.ComponentName}/io_channels/{textIdentifier.ChannelId}";

    private static string CreateUriPath(Guid uniqueId) => $"altacomponent:/{uniqueId}";

    private static string CreateUriDevice(string connectionPoint) => $"galtenix-runtime+{connectionPoint}";

    private static string CreateFilePath(string uri) => new Uri(uri).LocalPath;

    private Option<BreakpointLocation> FindPossibleLocationBy(BreakpointParameters parameter) =>
        _possibleLocations[parameter.FileName].SingleOrDefault(location => Some(location.Range)
            .Map(range =>
                parameter.LineNumber >= range!.Start.Line && parameter.LineNumber <= range.End.Line)
            .GetOrElse(() => false));

    /// <summary>
    /// Local paths are compared ignoring case, so two spellings of the same file still match. A
    /// different document, or no suspended thread, gives null.
    /// </summary>
    private int? TryGetFrameIdBy(string documentUri) =>
        _suspendedThread.Match(thread =>
            new Uri(thread.TopFrame.Document.Uri).LocalPath.Equals(new Uri(documentUri).LocalPath,
                StringComparison.OrdinalIgnoreCase)
                ? thread.TopFrame.FrameId
                : default(int?), () => default(int?));

    /// <summary>
    /// Tokens come in groups of five: line delta, column delta, length, type and modifiers. The
    /// column resets only when the line delta is non-zero. For [0,4,3,1,0, 0,6,2,1,0, 2,5,1,1,0]
    /// the positions are (0,4), (0,10) and (2,5). The length must be a multiple of five, or the
    /// reads past the end throw.
    /// </summary>
    private static ImmutableArray<SemanticToken> AggregateTokens(uint[] tokens)
    {
        var resultTokens = FList<SemanticToken>.Empty;
        uint line = 0;
        uint column = 0;
        for (var i = 0; i < tokens.Length; i++)
        {
            line += tokens[i];
            if (tokens[i] > 0)
                column = 0;
            column += tokens[++i];
            resultTokens = resultTokens.AddFirst(
                new SemanticToken(line, column, tokens[++i], tokens[++i], tokens[++i]));
        }

        // AsImmutableArray wraps the new array without copying it. This is fine because nothing
        // else holds that array.
        return ImmutableCollectionsMarshal.AsImmutableArray(resultTokens.ToArray());
    }

    /// <summary>
    /// The handler is registered before the message is sent, so even a fast reply finds it. The
    /// deadline is the current tick count plus the lifetime in milliseconds, 20000 by default. The
    /// id is incremented before sending, so a request that is not awaited never reuses it.
    /// </summary>
    private Task SendRequest(
        ILanguageServerProcess process, 
        string method, 
        object? parameters,
        Func<ResponseMessage, Task> handleResponseAction, 
        int timeoutMilliseconds = 20000,
        Func<Task>? onTimeoutCallback = null) =>
        Some(_requestId++)
            .Map(requestId => new PendingRequest(requestId, handleResponseAction,
                Environment.TickCount64 + timeoutMilliseconds,
                () => Self.Send(new TimeToLiveExpired(requestId, method, onTimeoutCallback))))
            .Tap(request => _responseHandlers.Add(request.Id, request))
            .Map(request => new RequestMessage(request.Id, method, parameters))
            .Tap(message => process.SendMessage(message));

    /// <summary>
    /// Notifications get a fixed deadline of 5000 ms, and when it runs out the shared _cts is
    /// cancelled.
    /// </summary>
    private NotificationMessage CreateNotificationMessage(string method, object? parameters) =>
        new(method, parameters, () => _cts.CancelAsync(), Environment.TickCount64 + 5000);

    public override StopWaiting Stop()
    {
        // Disposes the time provider only if it implements IDisposable, and does so before the
        // agent stops.
        _timeProvider.AsOption<IDisposable>().Tap(disposable => disposable.Dispose());
        return base.Stop();
    }

    public void Post(ILanguageServerMessage message)
    {
        _syncAgent.Post(message);
    }

    private Task Tell(ILanguageServerMessage msg) => Self.Send(msg);

    /// <summary>
    /// Carries the request id and method so the expiry handler can find the pending request. It may
    /// also carry an optional callback to run.
    /// </summary>
    private sealed class TimeToLiveExpired(
        int requestId, 
        string requestMethod,
        Func<Task>? handle = null) : ILanguageServerMessage
    {
        public int RequestId { get; } = requestId;

        public string RequestMethod { get; } = requestMethod;

        public Option<Func<Task>?> Handle { get; } = handle;
    }
    
    /// <summary>
    /// Asks this agent itself, so the read happens inside its own message loop. A null reply
    /// throws.
    /// </summary>
    private Task<FList<ITimeToLive>> GetAllMessages() => Self
        .Ask<FList<ITimeToLive>>(new LoadAllRequests()).Then(list => list ?? throw new InvalidOperationException());
    
    /// <summary>
    /// Volatile.Read returns the most recently published list reference.
    /// </summary>
    private Task<FList<ITimeToLive>> LoadAllMessages() => Task.FromResult(Volatile.Read(ref _notifyMessages));
    
    private sealed class LoadAllRequests : ILanguageServerMessage
    {
    }
}
