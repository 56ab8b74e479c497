/*
 * Bridges editor events and an external language server process: each Handle overload maps one
 * message to a textDocument notification or request on the current process, which lives in the
 * optional _languageServerProcess. Open handlers register a URI in _documentVersions at version 0,
 * change handlers raise it by one before notifying, and close handlers drop it, so a document must
 * be opened before it can be changed. Request handlers pass a static response builder through
 * HandleResponse, which turns the server's raw reply into a typed result for the caller's
 * callback. StopV2 resets every piece of shared state so a later process starts from nothing.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.Diagnostic;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.CommandResults;
using LanguageServerProxy.Messages.Commands;
using LanguageServerProxy.Messages.Diagnostics;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Messages.Responses;
using LanguageServerProxy.Messages.Responses.Diagnostics;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy : BaseReplyAgent<ILanguageServerMessage>, ISyncAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Needs a running process and a URI already present in _documentVersions; otherwise
    /// ThrowIfNone raises InvalidOperationException, and no TryCatch wraps this chain. The version
    /// is raised before the notification is built, so after opening at 0 the first change sends 1
    /// and the second sends 2. Semantic tokens are requested only when OnSuccess is present, and
    /// the request has no timeout.
    /// </summary>
    Task Handle(SourceCodeChangedV2 c) => _languageServerProcess
        .ThrowIfNone<InvalidOperationException>()
        .Map(process => (uri: CreateUri(c.Identifier), process))
        .Where(tuple => _documentVersions.ContainsKey(tuple.uri))
        .ThrowIfNone<InvalidOperationException>()
        .Tap(tuple => _documentVersions[tuple.uri] += 1)
        .Tap(tuple => SendNotifyMessage(
                CreateNotificationMessage("textDocument/didChange",
                    new DidChangeTextDocumentParams(
                        new VersionedTextDocumentIdentifier(_documentVersions[tuple.uri])
                        {
                            Uri = tuple.uri
                        },
                        ImmutableCollectionsMarshal.AsImmutableArray(new[] { new TextDocumentContentChangeEvent(c.Content) })
                    )
                ),
                tuple.process,
                onFailure: c.OnFailure
            )
        )
        .Tap(tuple => c.OnSuccess
        .AsOption()
        .Tap(func => SendRequest(
            tuple.process,
            "textDocument/semanticTokens/full",
            new SemanticTokensParams(
                new TextDocumentIdentifier
                {
                    Uri = tuple.uri
                }
            ),
            HandleResponse(
                HandleSemanticTokensResponse(result => func(result.Highlights))
            )
        ))
        )
        .Ignore();

    /// <summary>
    /// Same version rule as SourceCodeChangedV2, but failures are caught: exceptions go to
    /// _errorHandler and then c.OnFailure. c.OnFailure also serves as the notify-failure callback
    /// and as the callback when the highlight request passes 20000 ms. Each change sends one
    /// content change event carrying c.Content.
    /// </summary>
    Task Handle(ChangeDocumentCommand c) => TryCatch(() => _languageServerProcess
                .ThrowIfNone<InvalidOperationException>()
                .Map(process => (uri: CreateUri(c.Identifier), process))
                .Where(tuple => _documentVersions.ContainsKey(tuple.uri))
                .ThrowIfNone<InvalidOperationException>()
                .Tap(tuple => _documentVersions[tuple.uri] += 1)
                .Tap(tuple => SendNotifyMessage(
                        CreateNotificationMessage(
                            "textDocument/didChange",
                            new DidChangeTextDocumentParams(
                                new VersionedTextDocumentIdentifier(_documentVersions[tuple.uri])
                                {
                                    Uri = tuple.uri
                                },
                                ImmutableCollectionsMarshal.AsImmutableArray(new[] { new TextDocumentContentChangeEvent(c.Content) })
                            )
                        ),
                        tuple.process,
                        onFailure: c.OnFailure
                    )
                )
                .Tap(tuple => SendRequest(
                        tuple.process,
                        "textDocument/semanticTokens/full",
                        new SemanticTokensParams(new TextDocumentIdentifier
                        {
                            Uri = tuple.uri
                        }),
                        HandleResponse(HandleSemanticTokensResponse(c.OnSuccess)),
                        timeoutMilliseconds: 20000,
                        onTimeoutCallback: c.OnFailure
                    )
                )
        )
        .MatchError(
            ex => _errorHandler.Send(ex)
                .Then(c.OnFailure)
        );

    /// <summary>
    /// Builds the raw-response callback shared by the change and highlight handlers: the reply is
    /// deserialized as SemanticTokens, its tokens are merged by AggregateTokens, and the merged
    /// result is wrapped as RedrawHighlight inside ChangeDocumentResult before handle runs.
    /// </summary>
    static Func<object, Task> HandleSemanticTokensResponse(Func<ChangeDocumentResult, Task> handle) =>
        result => Deserialize<SemanticTokens>(result)
            .Map(tokens => AggregateTokens(tokens.Tokens))
            .Map(tokens => new RedrawHighlight(tokens))
            .Map(highlight => new ChangeDocumentResult
            {
                Highlights = highlight
            })
            .Tap(handle)
            .Ignore();
    
    /// <summary>
    /// The resets run only when a process is present. New memoized URI and path builders replace
    /// the old ones, so earlier cached conversions are not reused. Clearing _responseHandlers and
    /// setting _requestId back to 0 abandons replies still in flight. _languageServerProcess is set
    /// to None before Stop is called, which still works because Stop acts on the captured process
    /// value.
    /// </summary>
    Task Handle(StopV2 c) => _languageServerProcess
        .Tap(_ => _createFileUri = Memoization.Memoize<string, string>(CreateUriPath))
        .Tap(_ => _createFilePath = Memoization.Memoize<string, string>(CreateFilePath))
        .Tap(_ => _createPseudoDocumentUri = Memoization.Memoize<Guid, string>(CreateUriPath))
        .Tap(_ => _languageServerProcess = None)
        .Tap(_ => _responseHandlers.Clear())
        .Tap(_ => _requestId = 0)
        .Tap(_ => _documentVersions.Clear())
        .Tap(process => process.Stop())
        .Tap(_ => _isInitialized = false)
        .Tap(_ => _messageStash = new MessageStash<ILanguageServerMessage>())
        .MatchAll(
            () => c.OnStopped()
        );
    
    /// <summary>
    /// Prefers c.Uri and falls back to a URI built from c.Identifier. A URI already in
    /// _documentVersions fails the check and throws InvalidOperationException, so a document is
    /// never opened twice. No success or failure callback is passed.
    /// </summary>
    Task Handle(ProgramOpenedV2 c) => _languageServerProcess
        .ThrowIfNone<InvalidOperationException>()
        .Map(process => (uri: c.Uri ?? CreateUri(c.Identifier), process))
        .Where(tuple => !_documentVersions.ContainsKey(tuple.uri))
        .ThrowIfNone<InvalidOperationException>()
        .Tap(tuple => _documentVersions.Add(tuple.uri, 0))
        .Tap(tuple => SendNotifyMessage(
            CreateNotificationMessage(
                "textDocument/didOpen",
                new DidOpenTextDocumentParams(
                    new TextDocumentItem(tuple.uri, 0, c.Content, c.LanguageId)
                )
            ),
            tuple.process
        ))
        .Ignore();
    
    /// <summary>
    /// Registers the URI at version 0 before the didOpen is sent, so a change arriving next is
    /// accepted. Opening a URI that is already tracked throws. The caller's callbacks go to
    /// SendNotifyMessage, but no TryCatch wraps the chain.
    /// </summary>
    Task Handle(OpenDocumentCommand c) => _languageServerProcess
        .ThrowIfNone<InvalidOperationException>()
        .Map(process => (uri: CreateUri(c.Identifier), process))
        .Where(tuple => !_documentVersions.ContainsKey(tuple.uri))
        .ThrowIfNone<InvalidOperationException>()
        .Tap(tuple => _documentVersions.Add(tuple.uri, 0))
        .Tap(tuple => SendNotifyMessage(
            CreateNotificationMessage(
                "textDocument/didOpen",
                new DidOpenTextDocumentParams(
                    new TextDocumentItem(tuple.uri, 0, c.Content, c.LanguageId)
                )
            ),
            tuple.process,
            onFailure: c.OnFailure,
            onSuccess: c.OnSuccess
        ))
        .Ignore();

    /// <summary>
    /// Like OpenDocumentCommand, but inline options are translated into the TextDocumentItem when
    /// present; a null InlineDocumentOptions passes null. Exceptions, including the duplicate-URI
    /// throw, go to _errorHandler and then c.OnFailure.
    /// </summary>
    Task Handle(OpenInlineDocumentCommand c) => TryCatch(() => _languageServerProcess
            .ThrowIfNone<InvalidOperationException>()
            .Map(process => (uri: CreateUri(c.Identifier), process))
            .Where(tuple => !_documentVersions.ContainsKey(tuple.uri))
            .ThrowIfNone<InvalidOperationException>()
            .Tap(tuple => _documentVersions.Add(tuple.uri, 0))
            .Tap(tuple => SendNotifyMessage(
                CreateNotificationMessage(
                    "textDocument/didOpen",
                    new DidOpenTextDocumentParams(
                        new TextDocumentItem(tuple.uri, 0, c.Content, c.LanguageId, c.InlineDocumentOptions is null ? null : Translator.From(c.InlineDocumentOptions))
                    )
                ),
                tuple.process,
                onFailure: c.OnFailure,
                onSuccess: c.OnSuccess
            ))
            .Ignore()
        )
        .MatchError(ex => _errorHandler.Send(ex).Then(c.OnFailure));
    
    /// <summary>
    /// With no process this completes at once and leaves _documentVersions unchanged. Otherwise the
    /// entry is removed before didClose is sent, so reopening the same URI starts again at version
    /// 0. No check requires the URI to have been opened first.
    /// </summary>
    Task Handle(ProgramClosedV2 c) => _languageServerProcess.Match(
        process => Some(c.Uri ?? CreateUri(c.Identifier))
            .Tap(fileUri => _documentVersions.Remove(fileUri))
            .Tap(fileUri => SendNotifyMessage(
                CreateNotificationMessage(
                    "textDocument/didClose",
                    new DidCloseTextDocumentParams(
                        new TextDocumentIdentifier
                        {
                            Uri = fileUri
                        }
                    )
                ),
                process
            )),
        () => Task.CompletedTask
    );
    
    /// <summary>
    /// Same removal-then-didClose order as ProgramClosedV2, using only c.Identifier for the URI.
    /// With no process neither callback is called.
    /// </summary>
    Task Handle(CloseDocumentCommand c) => _languageServerProcess.Match(
        process => Some(CreateUri(c.Identifier))
            .Tap(fileUri => _documentVersions.Remove(fileUri))
            .Tap(fileUri => SendNotifyMessage(
                CreateNotificationMessage(
                    "textDocument/didClose",
                    new DidCloseTextDocumentParams(
                        new TextDocumentIdentifier
                        {
                            Uri = fileUri
                        }
                    )
                ),
                process,
                onFailure: c.OnFailure,
                onSuccess: c.OnSuccess
            )),
        () => Task.CompletedTask
    );
    
    /// <summary>
    /// Builds a completion context from the character before the caret and sends
    /// textDocument/completion with a 20000 ms timeout. The translated items go to
    /// c.OnCompletionReceived.
    /// </summary>
    Task Handle(RequestCompletionListV2 c)
    {
        return _languageServerProcess.ThrowIfNone<InvalidOperationException>()
            .Tap(process =>
            {
                // Example with trigger characters ["."]: a '.' before the caret gives
                // TriggerCharacter with ".", while 'a' gives Invoked with no character. The
                // document uri is c.Uri, or CreateUri(c.Identifier) when c.Uri is null.
                return Some(c.LastCharacterBeforeCaret.ToString())
                    .Map(symbolBeforeCaret => _completionTriggerCharacters.Contains(symbolBeforeCaret) switch
                    {
                        true => new CompletionContext(CompletionTriggerKind.TriggerCharacter,
                            symbolBeforeCaret),
                        false => new CompletionContext(CompletionTriggerKind.Invoked, null)
                    })
                    .Map(context => (c.Uri ?? CreateUri(c.Identifier), context))
                    .Tap(tuple => SendRequest(process, "textDocument/completion", new CompletionParams(
                        new TextDocumentIdentifier
                        {
                            Uri = tuple.Item1
                        }, new LanguageServerProtocol.Position
                        {
                            Line = c.LineNumber, Character = c.Offset
                        }, tuple.Item2), HandleResponse(HandleCompletionResponse(response =>
                        c.OnCompletionReceived.Invoke(response.CompletionList))), timeoutMilliseconds: 20000));
            })
            .Ignore();
    }

    /// <summary>
    /// Variant for CompletionListRequest: the uri always comes from c.Identifier, decoded results
    /// go to c.OnSuccess, and the extra delegate after the timeout calls c.OnFailureV2.
    /// </summary>
    Task Handle(CompletionListRequest c)
    {
        // Exceptions thrown while the request is being set up, such as ThrowIfNone when no process
        // is stored, are caught here.
        try
        {
            return _languageServerProcess.ThrowIfNone<InvalidOperationException>()
                .Tap(process =>
                {
                    return Some(c.LastCharacterBeforeCaret.ToString())
                        .Map(symbolBeforeCaret => _completionTriggerCharacters.Contains(symbolBeforeCaret) switch
                        {
                            true => new CompletionContext(CompletionTriggerKind.TriggerCharacter,
                                symbolBeforeCaret),
                            false => new CompletionContext(CompletionTriggerKind.Invoked, null)
                        })
                        .Map(context => (CreateUri(c.Identifier), context))
                        .Tap(tuple => SendRequest(process, "textDocument/completion", new CompletionParams(
                            new TextDocumentIdentifier
                            {
                                Uri = CreateUri(c.Identifier)
                            }, new LanguageServerProtocol.Position
                            {
                                Line = c.LineNumber, Character = c.Offset
                            }, tuple.Item2), HandleResponse(HandleCompletionResponse(c.OnSuccess)),
                            timeoutMilliseconds: 20000, () => c.OnFailureV2()));
                })
                .Ignore();
        }
        catch (Exception ex)
        {
            // The exception goes to _errorHandler first and c.OnFailureV2 follows, so the caller
            // learns of the failure after it has been reported.
            return _errorHandler.Send(ex).Then(c.OnFailureV2);
        }
    }

    /// <summary>
    /// Success handler for completion. A non-null result is decoded as a protocol CompletionList,
    /// each item is converted with Translator.From, and the array goes to onCompletionReceived. A
    /// null result sends an empty list, so the callback is called in both cases.
    /// </summary>
    private static Func<object, Task> HandleCompletionResponse(
        Func<CompletionListResponse, Task> onCompletionReceived) =>
        result => result
            .AsOption()
            .Tap(r => Deserialize<LanguageServerProtocol.CompletionList>(r)
                .Map(deserialized => deserialized.Items.Select(item => Translator.From(item)).ToImmutableArray())
                .Map(completionItems => new CompletionListResponse { CompletionList = completionItems })
                .Tap(onCompletionReceived))
            .IfNone(() =>
                onCompletionReceived(
                    new CompletionListResponse { CompletionList = ImmutableArray<Messages.Completion.CompletionItem>.Empty }));

    /// <summary>
    /// Requests full semantic tokens for c.Identifier's URI and passes only the Highlights part to
    /// c.OnSuccess. There is no timeout or failure callback, and the document's version is left
    /// unchanged.
    /// </summary>
    Task Handle(RequestHighlight c) => _languageServerProcess
        .ThrowIfNone<InvalidOperationException>()
        .Tap(process => SendRequest(
                process,
                "textDocument/semanticTokens/full",
                new SemanticTokensParams(new TextDocumentIdentifier
                {
                    Uri = CreateUri(c.Identifier)
                }),
                HandleResponse(HandleSemanticTokensResponse(result =>
                    c.OnSuccess(result.Highlights)))
            )
        ).Ignore();

    /// <summary>
    /// Has a 20000 ms timeout but no timeout callback, so the caller hears only on success. A
    /// missing process throws without being caught here.
    /// </summary>
    Task Handle(RequestDiagnosticsCommand c) => _languageServerProcess
        .ThrowIfNone<InvalidOperationException>()
        .Tap(process => SendRequest(
                process,
                "textDocument/diagnostic",
                new DocumentDiagnosticParams(new TextDocumentIdentifier
                {
                    Uri = CreateUri(c.Identifier)
                }),
                HandleResponse(HandleDiagnosticResponse(result => c.OnSuccess(result))),
                timeoutMilliseconds: 20000
            )
        )
        .Ignore();

    /// <summary>
    /// c.OnFailureV2 serves two roles: HandleResponse receives it as the failure callback, and it
    /// runs after _errorHandler reports an exception thrown while sending.
    /// </summary>
    Task Handle(DiagnosticsRequest r) => TryCatch(() => 
            _languageServerProcess
                .ThrowIfNone<InvalidOperationException>()
                .Tap(process => SendRequest(
                        process,
                        "textDocument/diagnostic",
                        new DocumentDiagnosticParams(new TextDocumentIdentifier
                        {
                            Uri = CreateUri(r.Identifier)
                        }),
                        HandleResponse(HandleDiagnosticResponse(result => r.OnSuccess(result)), r.OnFailureV2),
                        timeoutMilliseconds: 20000
                    )
                )
                .Ignore()
        ).MatchError(ex => _errorHandler.Send(ex).Then(() => r.OnFailureV2()));

    /// <summary>
    /// Each diagnostic message is converted with Translator.From, and ImmutableCollectionsMarshal
    /// wraps the resulting array as an ImmutableArray without copying it; the array is not
    /// referenced elsewhere, so it stays unchanged.
    /// </summary>
    static Func<object, Task> HandleDiagnosticResponse(Func<RequestDiagnosticsResult, Task> onDiagnosticsReceivedCallback) => 
        result => Deserialize<Diagnostics>(result)
            .Map(diagnostics => new RequestDiagnosticsResult
            {
                DiagnosticMessages = ImmutableCollectionsMarshal.AsImmutableArray(diagnostics.Messages.Select(Translator.From).ToArray())
            })
            .Tap(onDiagnosticsReceivedCallback)
            .Ignore();
}
