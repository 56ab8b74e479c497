/*
 * Runs one language-server process per proxy and talks to it by request and notification messages,
 * keeping incoming IDE messages in a stash until the server has been initialized. Each outgoing
 * request is stored in a table keyed by its id; a server response looks up that entry, runs its
 * handler and removes it. A time-to-live manager regularly reads a snapshot of that table, and a
 * second one reads the notice list, so that entries that wait too long expire. The initialize
 * reply supplies completion trigger characters and semantic token types, then registers
 * message-bus channels and reports the project file as changed.
 */
using System.Collections.Immutable;
using System.Text.Json;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using LanguageServerProxy.LanguageServerProtocol;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.Commands;
using LanguageServerProxy.Messages.Diagnostics;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Properties;
using MessageBus;
using BreakpointLocation = LanguageServerProxy.LanguageServerProtocol.OnlineMode.BreakpointLocation;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy: BaseReplyAgent<ILanguageServerMessage>, ISyncAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Server method names for creating a batch of value writes and for writing a single value.
    /// </summary>
    private const string CreateTransactionMethodName = "debug/value/createBatch";
    private const string WriteValueMethodName = "debug/value/write";

    private readonly IAgent<Exception> _errorHandler;
    private readonly IRunLanguageServerProcess _runLanguageServerProcess;
    private readonly ITimeProvider _timeProvider;

    /// <summary>
    /// Memoized in the constructor, so each distinct path or id is converted once and then served
    /// from a cache for the proxy's lifetime.
    /// </summary>
    private Func<string, string> _createFileUri;
    private Func<string, string> _createFilePath;
    private Func<Guid, string> _createPseudoDocumentUri;
    /// <summary>
    /// Filled from the server's completionProvider.triggerCharacters in the initialize reply; empty
    /// until then.
    /// </summary>
    private ImmutableArray<string> _completionTriggerCharacters = ImmutableArray<string>.Empty;

    /// <summary>
    /// Holds messages that arrive before initialization, other than Initialize and StopV2.
    /// </summary>
    private MessageStash<ILanguageServerMessage> _messageStash;
    /// <summary>
    /// None until Initialize starts the server; a second Initialize while this is Some throws
    /// InvalidOperationException.
    /// </summary>
    private Option<ILanguageServerProcess> _languageServerProcess = None;
    private readonly Dictionary<string, int> _documentVersions = new();
    /// <summary>
    /// Pending requests keyed by request id. An entry leaves when its response is handled, or when
    /// its time-to-live expires first.
    /// </summary>
    private readonly Dictionary<int, PendingRequest> _responseHandlers = new();
    private int _requestId;
    /// <summary>
    /// While false, every general message goes through HandleBeforeInitialize instead of the
    /// dispatch switch.
    /// </summary>
    private bool _isInitialized;

    private ImmutableArray<BreakpointParameters> _breakpoints = ImmutableArray<BreakpointParameters>.Empty;
    private ImmutableArray<int> _breakpointIds = ImmutableArray<int>.Empty;
    private Dictionary<string, ImmutableArray<BreakpointLocation>> _possibleLocations = new ();
    private Option<ThreadInfo> _suspendedThread = None;

    private readonly Dictionary<string, ValueIdentifier> _variableIdentifiers = new ();

    private const int NotifyMessageTtl = 5000;

    /// <summary>
    /// Read with Volatile.Read by a time-to-live manager outside the agent's handlers, so it is
    /// swapped as a whole immutable list rather than changed in place.
    /// </summary>
    private FList<ITimeToLive> _notifyMessages = FList<ITimeToLive>.Empty;

    /// <summary>
    /// Disposed and replaced once the initialize reply has been handled.
    /// </summary>
    private CancellationTokenSource _cts;
    private readonly ISyncAgent<ILanguageServerMessage> _syncAgent;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;

    /// <summary>
    /// Handlers are registered before the time-to-live managers start, because the first manager
    /// asks this agent for LoadAllRequests and needs that ask handler to exist.
    /// </summary>
    public LanguageServerProxy(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRunLanguageServerProcess runLanguageServerProcess, ITimeProvider timeProvider, IMessageBus messageBus)
        : base(errorHandler, logAgent)
    {
        _logAgent = logAgent;
        _errorHandler = errorHandler;
        _runLanguageServerProcess = runLanguageServerProcess;
        _timeProvider = timeProvider;
        _messageBus = messageBus;
        // Synchronous facade whose messages are forwarded straight to this agent's own mailbox.
        _syncAgent = Agent.StartSync<ILanguageServerMessage>(Name, msg => Self.Send(msg), errorHandler.Send, logAgent.Send);
        _createFileUri = Memoization.Memoize<string, string>(CreateUriPath);
        _createFilePath = Memoization.Memoize<string, string>(CreateFilePath);
        _createPseudoDocumentUri = Memoization.Memoize<Guid, string>(CreateUriPath);
        _messageStash = new MessageStash<ILanguageServerMessage>();
        _cts = new ();

        RegisterHandler<ResponseMessage>(Handle);
        RegisterHandler<NotificationMessage>(Handle);
        RegisterHandler<TimeToLiveExpired>(Handle);
        RegisterHandler<ILanguageServerMessage>(Handle);

        // Answers the first time-to-live manager with a snapshot of the pending requests.
        RegisterAskHandler<LoadAllRequests, FList<ITimeToLive>>(Handle);

        // Reads pending requests through the agent's message queue instead of reading the
        // dictionary directly; a null reply is turned into an InvalidOperationException.
        TimeToLiveManager<ITimeToLive>.Start(
            errorHandler,
            () => Self.Ask<FList<ITimeToLive>>(new LoadAllRequests()).Then(list => list ?? throw new InvalidOperationException()),
            timeProvider);

        // Reads the notice list directly, with no round trip through the mailbox.
        TimeToLiveManager<ITimeToLive>.Start(
            errorHandler,
            () => Task.FromResult(Volatile.Read(ref _notifyMessages)),
            timeProvider);
    }

    private FList<ITimeToLive> Handle(LoadAllRequests b)
    {
        // Copies the values into a new list, so later additions or removals in the dictionary
        // don't change the snapshot already returned.
        return _responseHandlers.Values.Cast<ITimeToLive>().ToFList();
    }

    private Task Handle(ILanguageServerMessage message)
    {
        // Some(false) is filtered to None, so IfNone runs HandleBeforeInitialize; once initialized
        // the option stays Some and Tap dispatches by message type. A message type outside the
        // switch throws NotSupportedException.
        return Some(_isInitialized)
            .Where(isInitialized => isInitialized)
            .IfNone(() => HandleBeforeInitialize(message))
            .Tap((bool _) => message switch {
                Initialize msg => Handle(msg),
                SourceCodeChangedV2 msg => Handle(msg),
                ChangeDocumentCommand msg => Handle(msg),
                ProgramOpenedV2 msg => Handle(msg),
                OpenDocumentCommand msg => Handle(msg),
                OpenInlineDocumentCommand msg => Handle(msg),
                ProgramClosedV2 msg => Handle(msg),
                CloseDocumentCommand msg => Handle(msg),
                StopV2 msg => Handle(msg),
                RequestCompletionListV2 msg => Handle(msg),
                CompletionListRequest msg => Handle(msg),
                ConnectToOnlineSession msg => Handle(msg),
                DisconnectFromOnlineSession msg => Handle(msg),
                RequestForceVariables msg => Handle(msg),
                RequestRootOnlineVariables msg => Handle(msg),
                RequestOnlineVariableValues msg => Handle(msg),
                RequestChildrenVariables msg => Handle(msg),
                RequestHighlight msg => Handle(msg),
                RequestDiagnosticsCommand msg => Handle(msg),
                DiagnosticsRequest msg => Handle(msg),
                VerifyOnlineVariableValueCommand msg => Handle(msg),
                WriteOnlineVariableValue msg => Handle(msg),
                WriteOnlineVariableValues msg => Handle(msg),
                UnforceOnlineVariables msg => Handle(msg),
                SetBreakpointsCommand msg => Handle(msg),
                BreakpointLocationsRequest msg => Handle(msg),
                StepIntoCommand msg => Handle(msg),
                StepOverCommand msg => Handle(msg),
                StepOutCommand msg => Handle(msg),
                ContinueExecutingCommand msg => Handle(msg),
                RemoveBreakpointsCommand msg => Handle(msg),
                _ => throw new NotSupportedException()
            });
    }

    private Task Handle(NotificationMessage notification)
    {
        // Server notifications are recognized by the shape of their parameters, not by method
        // name; any other notification completes without action.
        return notification.Parameters switch {
            JsonElement element when IsThreadDidSuspendParameters(element) =>
                Handle(Deserialize<ThreadDidSuspendParameters>(element)),
            _ => Task.CompletedTask
        };
    }

    private static bool IsThreadDidSuspendParameters(JsonElement element)
    {
        // Both properties must be present. For example, parameters holding only "thread" are not
        // treated as a thread suspension.
        return element.TryGetProperty("thread", out _)
            && element.TryGetProperty("otherThreads", out _);
    }


    private Task Handle(TimeToLiveExpired ev)
    {
        // When the request was already answered and removed, nothing happens. Otherwise the drop
        // is logged with the request method, the entry is removed and the optional expiry callback
        // is run.
        return _responseHandlers
               .GetValueOrNone(ev.RequestId)
               .Tap(request => _logAgent.Send(new LogMessage(Resources.LS_RequestDropped, ev.RequestMethod)))
               .Tap(request => _responseHandlers.Remove(request.Id))
               .Tap(_ => ev.Handle
                            .Tap(func => func()))
               .Ignore()
            ;
    }

    private Task Handle(ResponseMessage response)
    {
        // A response with an unknown id is logged as obsolete, showing its result or else its
        // error. For a known id the handler's exception goes to the error handler, and Finally
        // removes the entry even when the handler throws.
        return _responseHandlers
               .GetValueOrNone(response.Id)
               .IfNone(() => _logAgent.Send(new LogMessage(Resources.LS_ObsoleteResponse, response.Result ?? response.Error)))
               .Tap(request =>
                   Prelude.TryCatch(() => request.Handle(response))
                          .OnFailure(exception => _errorHandler.Send(exception))
                          .Finally(() => _responseHandlers.Remove(response.Id))
               )
               .Ignore()
            ;
    }

    private Func<ResponseMessage, Task> HandleResponse(Func<object?, Task> successHandler, Func<Task> errorCallback = null)
    {
        // An LSP error is logged with its code and message, then errorCallback runs, or a
        // completed task is used when none was given. Without an error, the raw Result goes to
        // successHandler.
        return message => message.Error
               .AsOption()
               .Match(
                   error => _logAgent
                            .Send(new LogMessage("⚠️ LSP error: code-{0}, message-{1}", error.Code, error.Message))
                            .Then(() => errorCallback?.Invoke() ?? Task.CompletedTask),
                   () => successHandler(message.Result));
    }

    private Task HandleBeforeInitialize(ILanguageServerMessage message)
    {
        // Only Initialize and StopV2 are acted on before initialization; every other message is
        // stashed unchanged.
        return message switch {
            Initialize msg => Handle(msg),
            StopV2 msg => Handle(msg),
            _ => Some(message)
                .Tap(mes => _messageStash.Stash(mes))
                .AsTask()
        };
    }

    private Task Handle(Initialize c)
    {
        // Starts the server with this agent as receiver of its output and sends "initialize" with
        // a 20000 timeout. The request advertises snippet completion, no save notifications, full
        // semantic tokens using the caller's token types, and online-mode support. The process is
        // stored right after the send; the reply arrives later as a message, so
        // _languageServerProcess is already set when HandleInitializeResponse reads its Value.
        return _languageServerProcess
               .Match(
                   _ => throw new InvalidOperationException(),
                   () =>
                       Some(_runLanguageServerProcess.Run(Self))
                           .Tap(_ => GaltenixProject.ProjectFilePath = GaltenixProject.FindProjectFile(c.StFilesRootPath))
                           .Tap(process =>
                               SendRequest(
                                   process,
                                   "initialize",
                                   new InitializeParams(
                                       Environment.ProcessId,
                                       _createFileUri(c.StFilesRootPath),
                                       new ClientCapabilities(
                                           new TextDocumentClientCapabilities(
                                               new CompletionClientCapabilities(
                                                   new CompletionItemCapabilities(
                                                       snippetSupport: true
                                                   )),
                                               new TextDocumentSyncClientCapabilities(
                                                   dynamicRegistration: false,
                                                   willSave: false,
                                                   disSave: false,
                                                   willSaveWaitUntil: false
                                               ),
                                               new SemanticTokensClientCapabilities(
                                                   requests: new Requests(full: true),
                                                   tokenTypes: c.TokenTypes,
                                                   tokenModifiers: ImmutableArray<string>.Empty,
                                                   formats: ImmutableArray<string>.Empty
                                               )
                                           ),
                                           new ExperimentalFunctions(onlineModeSupport: true)
                                       ),
                                       new EndPointInfo("GaltenixIDE", "1.0.0")
                                   ),
                                   HandleResponse(
                                       HandleInitializeResponse(c.OnInitialized)),
                                   timeoutMilliseconds: 20000
                               ))
                           .Tap(process => _languageServerProcess = Some(process)))
               .Ignore();
    }

    private Func<object?, Task> HandleInitializeResponse(Func<(ImmutableArray<string> CompletionTriggerCharacters, ImmutableArray<string> TokenTypes), Task> onInitialized)
    {
        // Reads capabilities.completionProvider.triggerCharacters and
        // capabilities.semanticTokensProvider.legend.tokenTypes. GetProperty throws when either
        // path is missing. Trigger characters are kept here, and both arrays go to onInitialized;
        // a result that is not a JsonElement yields two empty arrays instead. It then replaces the
        // cancellation source, registers two message-bus channels and sends didChangeWatchedFiles
        // for the project file, where type 2 is the LSP "Changed" file event.
        return result =>
            Some(result).Cast<JsonElement>()
                        .Map(res => res.GetProperty("capabilities"u8.ToArray()))
                        .Map(res =>
                            (res.GetProperty("completionProvider"u8.ToArray())
                                .GetProperty("triggerCharacters"u8.ToArray())
                                .EnumerateArray().Select(e => e.GetString()!)
                                .ToImmutableArray(),
                                res.GetProperty("semanticTokensProvider"u8.ToArray())
                                   .GetProperty("legend"u8.ToArray())
                                   .GetProperty("tokenTypes"u8.ToArray())
                                   .EnumerateArray().Select(e => e.GetString()!)
                                   .ToImmutableArray()))
                        .Tap(res => _completionTriggerCharacters = res.Item1)
                        .Otherwise(() => onInitialized((ImmutableArray<string>.Empty, ImmutableArray<string>.Empty)))
                        .Tap(onInitialized)
                        .Tap(_ => _cts.Dispose())
                        .Tap(_ => _cts = new CancellationTokenSource())
                        .Tap(_ => SendNotifyMessage(CreateNotificationMessage("initialized", new { }), _languageServerProcess.Value!))
                        .Tap(_ => _isInitialized = true)
                        .Tap(_ => _messageStash.UnstashAllTo(Self))
                        .Bind(_ => SendNotification(
                            _languageServerProcess.Value!,
                            "workspace/didChangeWatchedFiles",
                            new DidChangeWatchedFilesParams(
                                new FileEvent[] { new (_createFileUri(GaltenixProject.ProjectFilePath), 2) }))
                            .AsTask())
            ;
    }

}
