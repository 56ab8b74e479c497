/*
 * Forwards editor work to an external shader language server and returns the replies. Connect or
 * SendInitialize starts the handshake. The initialize reply, handled in StartProcessing, sends the
 * initialized notification, sets _isInitialized, replays stashed messages and records the
 * completion trigger characters and the semantic token legend. After that, public methods build
 * protocol parameters and send them with SendRequest or SendNotifyMessage. Reply handlers decode
 * results with Deserialize and Tell them to Self or, when Self is absent, to the process's parent
 * actor. Most debugging calls send a request and return a completed task without awaiting its
 * reply.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.LanguageServerProtocol.OnlineMode;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.Completion;
using LanguageServerProxy.Messages.CommandResults;
using LanguageServerProxy.Messages.Diagnostics;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Messages.Responses;
using LanguageServerProxy.Messages.Responses.Diagnostics;
using static FunctionalProgramming.Prelude;
using Breakpoint = LanguageServerProxy.Messages.OnlineMode.Breakpoint;
using BreakpointLocation = LanguageServerProxy.Messages.OnlineMode.BreakpointLocation;

namespace LanguageServerProxy;

internal partial class LanguageServerProxy
    : BaseReplyAgent<ILanguageServerMessage>, ISyncAgent<ILanguageServerMessage>
{
    /// <summary>
    /// Current server process, set by Connect and emptied by SendShutdown. Entry points that call
    /// ThrowIfNone on it reject work while it is empty.
    /// </summary>
    private Option<ILanguageServerProcess> _languageServerProcess;
    private NotificationMessage _waitingInitializedNotificationMessage;
    /// <summary>
    /// Set once the initialize reply has been processed. The shader-state polling loop runs only
    /// while it is true, and the confirmation step and polling fault logging check it as well.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Messages held until the handshake completes; StartProcessing releases them to Self with
    /// UnstashAllTo right after it sets _isInitialized.
    /// </summary>
    private FList<ITimeToLive> _messageStash;
    /// <summary>
    /// Completion trigger characters the server advertised, empty when it gave none. The completion
    /// requests test the character before the caret against this list to choose the trigger kind.
    /// </summary>
    private ImmutableArray<string> _completionTriggerCharacters;

    private void OnInitialized((ImmutableArray<string> tokenTypes, ImmutableArray<string> tokenModifiers) arg)
    {
        // Delivers the legend as a SemanticTokenLegendReceived message to Self, so it is handled
        // in the agent's ordinary message order instead of inside the initialization callback.
        Self.Tell(new SemanticTokenLegendReceived(arg.tokenTypes, arg.tokenModifiers));
    }

    /// <summary>
    /// Runs a server-side command through workspace/executeCommand. The reply is fed to
    /// GetUpdatedHighlights for the stored process, and the second handler only calls
    /// completeCommand.
    /// </summary>
    public Task ExecuteCommand(ILanguageServerProcess process, string commandName, ImmutableArray<object> commandArgs,
        Action completeCommand)
    {
        var request = new ExecuteCommandParams(commandName, commandArgs);

        return SendRequest(process, "workspace/executeCommand", request, HandleResponse(result =>
        {
            // A null reply is treated as an error rather than an empty result, and so is the
            // absence of a stored process below.
            if (result == null)
            {
                throw new InvalidOperationException();
            }

            var highlights = _languageServerProcess.Match(process => GetUpdatedHighlights(result, process), () =>
            {
                throw new InvalidOperationException();
            });

            completeCommand();

            return highlights;
        }, _ =>
        {
            completeCommand();

            return Task.CompletedTask;
        }));
    }

    /// <summary>
    /// Starts the language server extension, stores its process and runs InitializeProcess on it.
    /// The callback passed in records the completion trigger characters, and the semantic token
    /// legend found in the capabilities goes to OnInitialized.
    /// </summary>
    private Task Connect()
    {
        Trace.WriteLine("Debug language server is starting...");

        LanguageServerExtension.Start();

        // ThrowIfNone raises InvalidOperationException when the extension has no running instance
        // after Start.
        var process = LanguageServerExtension.InstanceOption.Select(instance => instance.Process)
            .ThrowIfNone<InvalidOperationException>();

        // Stored before initialization begins, so handlers that run during the handshake can
        // already find the process.
        _languageServerProcess = process;

        // When this chain ends with no value, UnwrapOptionOrElse throws InvalidOperationException.
        return InitializeProcess(process,
                options =>
                {
                    // A null TriggerCharacters becomes an empty array, so later Contains checks
                    // never run on a default ImmutableArray, which would throw.
                    _completionTriggerCharacters =
                        options.TriggerCharacters ?? ImmutableArray<string>.Empty;
                })
            .Map(capabilities => capabilities.SemanticTokens.AsOption()
                .Map(options => options.Legend)
                .Map(legend => (tokenTypes: legend.TokenTypes, tokenModifiers: legend.TokenModifiers)))
            .Map(result => result.Tap(OnInitialized))
            .UnwrapOptionOrElse(() => { throw new InvalidOperationException(); });
    }

    /// <summary>
    /// Builds the success handler for the initialize reply. The steps run in this order: decode
    /// InitializeResult, send the initialized notification, set _isInitialized, replay the stash,
    /// record the completion trigger characters, then pass the semantic token legend to
    /// onInitialized.
    /// </summary>
    private Func<object, Task> StartProcessing(
        Func<(ImmutableArray<string> tokenTypes, ImmutableArray<string> tokenModifiers), Task> onInitialized) =>
        result => _languageServerProcess.Match(process =>
        {
            // The initialized notification is issued before the flag is set and before stashed
            // messages are replayed, so replayed requests are sent only after it.
            var completion =
                Deserialize<InitializeResult>(result)
                    .Tap(_ => SendNotifyMessage(CreateNotificationMessage("initialized"), process))
                    .Tap(_ => _isInitialized = true)
                    .Tap(_ => _messageStash.UnstashAllTo(Self))
                    .Map(initializeResult => initializeResult.ServerCapabilities)
                    .Tap(capabilities =>
                    {
                        // A server without a CompletionProvider leaves
                        // _completionTriggerCharacters as it was.
                        var completionOptions = capabilities.CompletionProvider.AsOption();

                        completionOptions.Tap(options =>
                            _completionTriggerCharacters =
                                options.TriggerCharacters ?? ImmutableArray<string>.Empty);
                    })
                    .Map(capabilities => capabilities.SemanticTokens.AsOption()
                        .Map(options => options.Legend)
                        .Map(legend => (tokenTypes: legend.TokenTypes, tokenModifiers: legend.TokenModifiers))
                        .Tap(onInitialized));

            // Only an undecodable reply reaches OrElse and throws; a null result, for example,
            // gives None. A server without semantic tokens still yields Some holding an empty
            // inner option, so onInitialized is simply not called.
            return completion
                .OrElse(() => throw new InvalidOperationException())
                .Ignore();
        }, () => { throw new InvalidOperationException(); });

    /// <summary>
    /// Asks the server for a document's text with shaderls/documentContent. HandleContent decodes
    /// the reply and passes it to onDocumentContent; the second handler does nothing.
    /// </summary>
    public Task RequestContent(ILanguageServerProcess process, string uri, Action<DocumentContent> onDocumentContent)
    {
        var request = new DocumentContent(uri);

        return SendRequest(process, "shaderls/documentContent", request,
            HandleResponse(HandleContent(onDocumentContent), _ => { return Task.CompletedTask; }));
    }

    /// <summary>
    /// Requires a process, then answers through InvokeIfReady, which does not contact the server.
    /// </summary>
    public Task RequestCompletionList(RequestCompletionList c)
    {
        return _languageServerProcess.ThrowIfNone<InvalidOperationException>()
            .Tap(process => InvokeIfReady(process, c.CompletionMessage))
            .Ignore();
    }

    /// <summary>
    /// Builds a completion context from the character before the caret and sends
    /// textDocument/completion with a 20000 ms timeout. The translated items go to
    /// c.OnCompletionReceived.
    /// </summary>
    public Task RequestCompletionListV2(RequestCompletionListV2 c)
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
                        }, new Position
                        {
                            Line = c.LineNumber, Character = c.Offset
                        }, tuple.Item2), HandleResponse(HandleCompletionResponse(response =>
                        c.OnCompletionReceived.Invoke(response.CompletionList))), requestTimeoutMs: 20000));
            })
            .Ignore();
    }

    /// <summary>
    /// Variant for CompletionListRequest: the uri always comes from c.Identifier, decoded results
    /// go to c.OnSuccess, and the extra delegate after the timeout calls c.OnFailureV2.
    /// </summary>
    public Task RequestCompletionListV2(CompletionListRequest c)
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
                            }, new Position
                            {
                                Line = c.LineNumber, Character = c.Offset
                            }, tuple.Item2), HandleResponse(HandleCompletionResponse(c.OnSuccess)),
                            requestTimeoutMs: 20000, () => c.OnFailureV2()));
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
    /// Replies at once with an empty CompletionListResponse, sent to Self or to the process's
    /// parent when Self is absent.
    /// </summary>
    private Task InvokeIfReady(ILanguageServerProcess process, CompletionMessage completionMessage)
    {
        var response = new CompletionListResponse
        {
            CompletionList = ImmutableArray<Messages.Completion.CompletionItem>.Empty
        };

        // IfSome sends only when a recipient exists; with neither Self nor a parent, the empty
        // reply is not delivered.
        FunctionalProgramming.Extensions.OptionTaskExtensions.IfSome(
            Self.IfNone(() => process.Parent.AsOption()),
            actorReference => actorReference.Tell(response));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Success handler for documentContent. A null result does nothing; any other result is decoded
    /// into DocumentContent and handed to the callback.
    /// </summary>
    private static Func<object, Task> HandleContent(Action<DocumentContent> onDocumentContent) =>
        result => result
            .AsOption()
            .Map(Deserialize<DocumentContent>)
            .MapAsync(values =>
            {
                onDocumentContent(values);

                return Task.CompletedTask;
            })
            .Ignore();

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
    /// Sends textDocument/didChange through SendTimeToLiveMessage. Both delegates end in
    /// SendChangeDocumentNotification: the first ignores its argument and builds a fresh didChange
    /// message, the second sends the message it receives.
    /// </summary>
    public Task SendChangedDocument(ILanguageServerProcess process, Document document, ImmutableArray<ContentChange> changes)
    {
        void ChangeDocumentRequest(NotificationMessage arg)
        {
            SendChangeDocumentNotification(process, arg, document, changes);
        }

        return SendTimeToLiveMessage(CreateNotificationMessage("textDocument/didChange"), _ =>
            ChangeDocumentRequest(CreateNotificationMessage("textDocument/didChange")), ChangeDocumentRequest);
    }

    /// <summary>
    /// Requests semantic tokens for a document and turns the reply into editor messages through
    /// CreateSemanticTokenMessages.
    /// </summary>
    public Task RequestSemanticTokens(ILanguageServerProcess process, Document document, SemanticTokens lastTokens, ImmutableArray<TextDocumentContentChangeEvent> changes)
    {
        // With a ResultId from lastTokens, the request asks for a delta against that result;
        // without one it is plain SemanticTokensParams. Both kinds go to
        // textDocument/semanticTokens/full/delta.
        var request = lastTokens.ResultId.AsOption().Map(resultId =>
        {
            return new SemanticTokensDeltaParams(resultId, new TextDocumentIdentifier
            {
                Uri = CreateUri(document.Identifier)
            }) as SemanticTokensParams;
        }).UnwrapOptionOrElse(() =>
        {
            return new SemanticTokensParams(new TextDocumentIdentifier
            {
                Uri = CreateUri(document.Identifier)
            });
        });

        // The selector prefers a decoded delta, which
        // GetSemanticTokensFromSemanticTokensDeltaResponse applies to lastTokens and changes.
        // Otherwise the reply is read as full tokens and passed through
        // SetupTokensWithWhitespaceRemoval, and if that is absent too it throws. The resulting
        // Data is then turned into messages.
        return SendRequest(process, "textDocument/semanticTokens/full/delta", request,
            HandleResponse(r =>
                Choose(Some(r),
                        () => r.AsOption().Map(Deserialize<SemanticTokensDelta>),
                        () => r.AsOption().Map(Deserialize<SemanticTokens>),
                        selector: (semanticTokensDelta, defaultMatch) => semanticTokensDelta
                            .Map(GetSemanticTokensFromSemanticTokensDeltaResponse(lastTokens, changes))
                            .UnwrapOptionOrElse(() =>
                                defaultMatch().Map(tokens => SetupTokensWithWhitespaceRemoval(tokens, changes))
                                    .UnwrapOptionOrElse(() => throw new InvalidOperationException()))
                        ).SelectMany(tokens => tokens.Data)
                    .MapAsync(CreateSemanticTokenMessages)
                    .Ignore(),
                _ => Task.CompletedTask)
        );
    }

    /// <summary>
    /// Appends extra five-number token groups for the lines of each change that the document
    /// reports as empty. The token record is threaded through Aggregate, so groups from every
    /// change accumulate in order.
    /// </summary>
    private SemanticTokens SetupTokensWithWhitespaceRemoval(SemanticTokens tokens, ImmutableArray<TextDocumentContentChangeEvent> changes)
    {
        // The document is looked up once by the tokens' Id and used for all changes.
        var document = Application.Instance.Documents[tokens.Id];

        return changes.Aggregate(tokens, (state, change) =>
        {
            // Each line of the inserted text is checked separately; text containing one newline
            // yields two lines to check.
            var newLines = change.Text.Split("\n");
            var delta = newLines.Length;
            var additionalLines = ImmutableArray<uint>.Empty;

            var lineEvaluation = 0;

            for (var i = 0; i < newLines.Length; i++)
            {
                // v is the document line that line i of the change lands on, counted from the
                // change's start line.
                var v = i + change.Range.Start.Line;

                // A group is added only for lines within GetNumberOfLines, inclusive, that
                // IsEmptyLine reports as empty.
                if (lineEvaluation <= document.GetNumberOfLines() && v <= document.GetNumberOfLines() &&
                    document.IsEmptyLine(v))
                {
                    // The first line starts at the change's start character; later lines start at
                    // column 0.
                    var startCharacter = i == 0 ? change.Range.Start.Character : 0;
                    // The last line ends at the length of the text from its final newline on,
                    // newline included; earlier lines use the range's end character. For text a,
                    // newline, bc that length is 3, so a last line starting at 0 gets offset 3.
                    var endCharacter = i == newLines.Length - 1
                        ? (uint) change.Text.Substring(Math.Max(0, change.Text.LastIndexOf("\n"))).Length
                        : change.Range.End.Character;

                    var offset = endCharacter - startCharacter;

                    // Each group follows the protocol's relative token layout: line, start
                    // character, length, then zero for the token type and zero for the modifiers.
                    // The line value is line v.
                    var linesToAdd = ImmutableArray<uint>.Empty
                        .Add((uint) v)
                        .Add(startCharacter)
                        .Add(offset)
                        .Add(0)
                        .Add(0);

                    additionalLines = additionalLines.AddRange(linesToAdd);
                }

                lineEvaluation = lineEvaluation + 1;
            }

            // with returns a copy, so the tokens passed in stay unchanged and the copy seeds the
            // next change.
            var newData = state.Data.AddRange(additionalLines);

            return state with
            {
                Data = newData
            };
        });
    }

    /// <summary>
    /// Builds and sends the didChange notification for one document from the editor's content
    /// changes.
    /// </summary>
    private void SendChangeDocumentNotification(ILanguageServerProcess process, NotificationMessage message, Document document,
        ImmutableArray<ContentChange> changes)
    {
        // The document's Type is cast directly to SyncKind. Its language and scheme form the
        // DocumentSelector that is sent with the change.
        var options = new TextDocumentChangeRegistrationOptions((SyncKind) document.Type)
        {
            DocumentSelector = new TextDocumentFilters
            {
                Language = document.Language,
                Scheme = document.Scheme
            }
        };

        SendNotifyMessage(message with
        {
            Params = new DidChangeTextDocumentParams(new VersionedTextDocumentIdentifier
            {
                TextDocumentIdentifier = new TextDocumentIdentifier
                {
                    Uri = CreateUri(document.Identifier)
                },
                Version = 1
            }, options.DocumentSelector, changes.Select(contentChange =>
                contentChange.Changes.Select(change => new TextDocumentContentChangeEvent
                {
                    Range = new Messages.Workspace.Range
                    {
                        Start = new Position
                        {
                            Line = change.Range.Start.Line,
                            Character = change.Range.Start.Character
                        },
                        End = change.Range.End.AsOption().Map(end => new Position
                        {
                            Line = end.Line,
                            Character = end.Character
                        }).UnwrapOr(() => new Position
                        {
                            Line = change.Range.Start.Line,
                            Character = change.Range.Start.Character
                        })
                    },
                    Text = change.Text
                })).ToImmutableArray())
        }, process);
    }

    public Task SendChangedOptions(ILanguageServerProcess process, Settings lspSettings)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the initialize request describing what the client supports, and completes the
    /// handshake through StartProcessing when the reply arrives.
    /// </summary>
    public Task SendInitialize(ILanguageServerProcess process,
        Func<(ImmutableArray<string> tokenTypes, ImmutableArray<string> tokenModifiers), Task> onInitialized)
    {
        // Advertises save notifications, completion with Markdown or plain-text documentation,
        // commit characters and no snippets, every SymbolKind for document and workspace symbols,
        // and utf-8 or utf-16 positions. The workspace folder is the file URI of the current
        // directory's full path, and ProcessId is this process's id.
        var request = new InitializeParams
        {
            ProcessId = Process.GetCurrentProcess().Id,
            RootUri = "",
            Capabilities = new ClientCapabilities
            {
                TextDocument = new TextDocumentClientCapabilities
                {
                    Synchronization = new TextDocumentSyncClientCapabilities
                    {
                        DidSave = true,
                        WillSave = true
                    },
                    Completion = new CompletionClientCapabilities
                    {
                        DynamicRegistration = true,
                        CompletionItem = new CompletionItemClientCapabilities
                        {
                            DocumentationFormat = ImmutableArray.Create(
                                MarkupKind.Markdown,
                                MarkupKind.PlainText
                            ),
                            SnippetSupport = false,
                            CommitCharactersSupport = true
                        }
                    },
                    References = new ReferenceClientCapabilities
                    {
                    },
                    DocumentSymbol = new DocumentSymbolClientCapabilities
                    {
                        SymbolKind = new SymbolKindClientCapabilities
                        {
                            ValueSet = ImmutableArray.Create(
                                SymbolKind.File,
                                SymbolKind.Module,
                                SymbolKind.Namespace,
                                SymbolKind.Package,
                                SymbolKind.Class,
                                SymbolKind.Method,
                                SymbolKind.Property,
                                SymbolKind.Field,
                                SymbolKind.Constructor,
                                SymbolKind.Enum,
                                SymbolKind.Interface,
                                SymbolKind.Function,
                                SymbolKind.Variable,
                                SymbolKind.Constant,
                                SymbolKind.String,
                                SymbolKind.Number,
                                SymbolKind.Boolean,
                                SymbolKind.Array,
                                SymbolKind.Object,
                                SymbolKind.Key,
                                SymbolKind.Null,
                                SymbolKind.EnumMember,
                                SymbolKind.Struct,
                                SymbolKind.Event,
                                SymbolKind.Operator,
                                SymbolKind.TypeParameter)
                        }
                    }
                },
                Workspace = new WorkspaceClientCapabilities
                {
                    Symbol = new WorkspaceSymbolClientCapabilities
                    {
                        DynamicRegistration = true,
                        SymbolKind = new SymbolKindClientCapabilities
                        {
                            ValueSet = ImmutableArray.Create(
                                SymbolKind.File,
                                SymbolKind.Module,
                                SymbolKind.Namespace,
                                SymbolKind.Package,
                                SymbolKind.Class,
                                SymbolKind.Method,
                                SymbolKind.Property,
                                SymbolKind.Field,
                                SymbolKind.Constructor,
                                SymbolKind.Enum,
                                SymbolKind.Interface,
                                SymbolKind.Function,
                                SymbolKind.Variable,
                                SymbolKind.Constant,
                                SymbolKind.String,
                                SymbolKind.Number,
                                SymbolKind.Boolean,
                                SymbolKind.Array,
                                SymbolKind.Object,
                                SymbolKind.Key,
                                SymbolKind.Null,
                                SymbolKind.EnumMember,
                                SymbolKind.Struct,
                                SymbolKind.Event,
                                SymbolKind.Operator,
                                SymbolKind.TypeParameter)
                        }
                    }
                },
                General = new GeneralCapabilities
                {
                    PositionEncodings = ImmutableArray.Create("utf-8", "utf-16")
                }
            },
            WorkspaceFolders = ImmutableArray.Create(new WorkspaceFolder
            {
                Uri = new System.Uri(new DirectoryInfo(Directory.GetCurrentDirectory()).FullName).AbsoluteUri
            })
        };
        // onInitialized is called from StartProcessing only when the server reports a semantic
        // token legend.
        return SendRequest(process, "initialize", request, HandleResponse(StartProcessing(onInitialized), _ => Task.CompletedTask));
    }

    /// <summary>
    /// Asks the server for a point of interest at a position with shaderls/POI. FromLineInfo
    /// converts the editor position, and HandlePoi forwards the decoded reply.
    /// </summary>
    public Task SendTextDocumentPositionRequest(ILanguageServerProcess process, Document document, string method, LineInfo lineInfo)
    {
        var request = new TextDocumentPositionParams(
            new TextDocumentIdentifier
            {
                Uri = CreateUri(document.GetIdentifier())
            },
            FromLineInfo(lineInfo)
        );

        return SendRequest(process, "shaderls/POI", request,
            HandleResponse(HandlePoi, _ => Task.CompletedTask));
    }

    /// <summary>
    /// Shuts the server down and calls onShutdown either from the reply handler or from the
    /// delegate given after the timeout.
    /// </summary>
    public Task SendShutdown(ILanguageServerProcess process, Action onShutdown)
    {
        var request = Unit.Instance;

        // The process is forgotten before the request is sent, so entry points using ThrowIfNone
        // reject new work from this point, even while the reply is pending.
        _languageServerProcess = None<ILanguageServerProcess>();

        var shutdownDone = 0;
        void ShutdownOnce()
        {
            if (System.Threading.Interlocked.Exchange(ref shutdownDone, 1) == 0)
            {
                onShutdown();
            }
        }

        return SendRequest(process, "shutdown", request,
            HandleResponse(result =>
            {
                ShutdownOnce();
                return HandleShutdown(result);
            }, _ =>
            {
                ShutdownOnce();
                return Task.CompletedTask;
            }), requestTimeoutMs: 20000, () =>
            {
                ShutdownOnce();
                return Task.CompletedTask;
            });
    }

    /// <summary>
    /// Requests the document's symbols; HandleSymbolResponse parses the untyped reply.
    /// </summary>
    public Task RequestSymbols(ILanguageServerProcess process, string documentUri)
    {
        var command = new DocumentSymbolParams(new TextDocumentIdentifier
        {
            Uri = documentUri
        });

        return SendRequest(process, "textDocument/documentSymbol", command,
            HandleResponse(HandleSymbolResponse, _ => Task.CompletedTask));
    }

    /// <summary>
    /// didSave is a notification, so the returned task covers only sending it.
    /// </summary>
    public Task SendDidSave(ILanguageServerProcess process, string documentUri)
    {
        var message = CreateNotificationMessage("textDocument/didSave",
            new DidSaveTextDocumentParams(new TextDocumentIdentifier
            {
                Uri = documentUri
            })
        );

        return SendNotifyMessage(message, process);
    }

    /// <summary>
    /// Sends one textDocument/diagnostic request per changed document, addressed by the Uri the
    /// application holds for its Identifier, and joins the tasks with Then.
    /// </summary>
    public Task GetDiagnostics(ILanguageServerProcess process, ImmutableArray<Document> changedDocuments)
    {
        var urisToDocuments = changedDocuments
            .Select(doc => (uri: Application.Instance.Documents[doc.Identifier].Uri, doc));

        // changedDocuments must not be empty, because Aggregate without a seed throws
        // InvalidOperationException on an empty sequence. Each request is created as Aggregate
        // walks the sequence.
        return urisToDocuments.ToImmutableArray().Select(tuple => SendDocumentDiagnosticRequest(process, tuple.doc, new DocumentDiagnosticParams
            {
                TextDocument = new TextDocumentIdentifier
                {
                    Uri = tuple.uri
                }
            })).Aggregate((prev, next) => prev.Then(_ => next));
    }

    /// <summary>
    /// Decodes the diagnostic reply and reports it as a RequestDiagnosticsResult. The result holds
    /// this one document's identifier with a full report of the items, plus an empty list of uris.
    /// </summary>
    private Task SendDocumentDiagnosticRequest(ILanguageServerProcess process, Document document, DocumentDiagnosticParams p)
    {
        return SendRequest(process, "textDocument/diagnostic", p, HandleResponse(diagnostics => Deserialize<Diagnostics>(diagnostics).Tap(d =>
        {
            // The result goes to Self, or to the process's parent when Self is absent.
            _ = Self.IfNone(() => process.Parent.AsOption())
                .Tell(new RequestDiagnosticsResult(ImmutableArray.Create((document.GetIdentifier(),
                    new Messages.Responses.Diagnostics.Diagnostics(
                        FullDocumentDiagnosticReport.RelatedFullDocumentDiagnosticReport, d.Items))), ImmutableArray<DocumentUri>.Empty));
        }), _ => Task.CompletedTask));

    }

    /// <summary>
    /// Forwards the exception to Self or to the parent of the current process. When there is no
    /// process, the parent is read from a ProcessWrapper built from None values.
    /// </summary>
    public Task InternalError(ApplicationException exception)
    {
        return FunctionalProgramming.Extensions.OptionTaskExtensions.IfSome(
            Self.IfNone(() =>
                _languageServerProcess.IfNone(() => new ProcessWrapper(None<Process>(), None<IActorRef>(), default))
                    .Parent.AsOption()), actorRef => actorRef.Tell(exception));
    }

    /// <summary>
    /// Sends shaderls/compileProject as a JSON-RPC 2.0 notification with info as its params, so no
    /// reply is awaited.
    /// </summary>
    public Task CompileProjectAsync(ILanguageServerProcess process, CompileProjectRequestInfo info)
    {
        var @params = new NotificationMessage
        {
            ProtocolVersion = "2.0",
            Method = "shaderls/compileProject",
            Params = info
        };
        return SendNotifyMessage(@params, process);
    }

    /// <summary>
    /// Sends launch with the listening port from the service message. Once the server replies, it
    /// sends setConnectedSession with the message's Pid inside a transaction opened on the process.
    /// </summary>
    public Task SetConnectedSession(ServiceMessage serviceMessage, ILanguageServerProcess process)
    {
        // The port is decoded before anything is sent. A message without one makes ThrowIfNone
        // throw here, so launch is not sent.
        SendRequest(process, "launch",
            new LaunchParams(Deserialize<ConnectDebugSessionResponse>(serviceMessage)
                .Map(response => response.ListeningPort).ThrowIfNone()), HandleResponse(m =>
            {
                // CreateTransaction yields an option, and setConnectedSession is sent only when a
                // transaction was created.
                return process.CreateTransaction().Tap(transaction =>
                {
                    _ = SendRequest(transaction, "setConnectedSession", new SetConnectedSessionParams(serviceMessage.Pid),
                        HandleResponse(_ => Task.CompletedTask, _ => Task.CompletedTask));
                });

                static Task<Option<ILanguageServerProcess>> IfNone() => Task.FromResult(None<ILanguageServerProcess>());
            }));
        // Returns at once; the launch reply is handled later, and the caller does not wait for it.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Requests the variables under a reference and forwards their values as a VariablesResponse to
    /// Self or the process's parent. The call returns before the reply arrives.
    /// </summary>
    public Task GetVariablesRequest(int variableReference, ILanguageServerProcess process)
    {
        var message = CreateComplexRequestMessage("variables", new VariablesParams(variableReference));

        _ = SendRequest(process, message.Method, message, HandleResponse(m =>
        {
            var possibleValues = Deserialize<VariablesResponse>(m);
            // The handler's own result is the list of variable names; the second handler gives an
            // empty list instead.
            var names = possibleValues.Map(response => response.Variables.Select(variable => variable.Name)
                .ToImmutableArray());

            // Only a decoded reply is forwarded, and the Unwrap below runs only after this Some
            // check.
            if (possibleValues is Some<VariablesResponse>)
            {
                // Each variable becomes a ValueItem made of its value, its indexed and named child
                // counts, and its own VariablesReference.
                _ = Self.IfNone(() => process.Parent.AsOption())
                    .Tell(new VariablesResponse(possibleValues.Map(response =>
                        response.Variables
                            .Select(variable => new Messages.OnlineMode.ValueItem(variable.Value,
                                variable.IndexedVariables, variable.NamedVariables, variable.VariablesReference))
                            .ToImmutableArray()).Unwrap()));
            }

            return names;
        }, _ => ImmutableArray<string>.Empty));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same flow as GetVariablesRequest but with the children method. A decoded reply is forwarded
    /// as a ChildrenVariablesResponse built from its Items.
    /// </summary>
    public Task GetChildrenVariablesRequest(int variableReference, ILanguageServerProcess process)
    {
        var message = CreateComplexRequestMessage("children", new VariablesParams(variableReference));

        _ = SendRequest(process, message.Method, message, HandleResponse(m =>
        {
            var possibleValues = Deserialize<ChildrenVariablesResponse>(m);

            if (possibleValues is Some<ChildrenVariablesResponse>)
            {
                _ = Self.IfNone(() => process.Parent.AsOption())
                    .Tell(new ChildrenVariablesResponse(possibleValues.Map(response =>
                        response.Items
                            .Select(variable => new Messages.OnlineMode.ValueItem(variable.Value,
                                variable.IndexedVariables, variable.NamedVariables, variable.VariablesReference))
                            .ToImmutableArray()).Unwrap()));
            }

            // The handler itself returns an empty array in every case; the results reach the
            // recipient only through the Tell above.
            return ImmutableArray<Messages.OnlineMode.ValueItem>.Empty;
        }, _ => ImmutableArray<Messages.OnlineMode.ValueItem>.Empty));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends readValue for one member of a variable reference, identified by the integer name, and
    /// forwards the decoded value as a single ValueItem.
    /// </summary>
    public Task GetReadValueRequest(int variablesReference, int name, ILanguageServerProcess process)
    {
        var message = CreateComplexRequestMessage("readValue", new ReadValueParams(variablesReference, name));

        _ = SendRequest(process, message.Method, message, HandleResponse(m => Deserialize<ReadValueResponse>(m)
            .Map(response =>
            {
                var valueItem = new Messages.OnlineMode.ValueItem(response.Value, response.IndexedVariables,
                    response.NamedVariables, response.VariablesReference);
                _ = Self.IfNone(() => process.Parent.AsOption())
                    .Tell(valueItem);

                // The second handler yields an empty ValueItem, with an empty string and zero
                // counts.
                return valueItem;
            }), _ => new Messages.OnlineMode.ValueItem(string.Empty, 0, 0, 0)));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Asks the server to open a debug session for a shader, passing the directory of tempPath and
    /// the shader name.
    /// </summary>
    public Task StartConnectionReply(ILanguageServerProcess process, string tempPath, string shaderName,
        Func<int, Task> onConnected, Func<Task> onFailure)
    {
        // GetDirectoryName gives null for a root path and an empty string for a bare file name, so
        // in both cases an empty directory is sent.
        var message = CreateComplexRequestMessage("connectDebugSession",
            new ConnectDebugSessionParams(Path.GetDirectoryName(tempPath) ?? string.Empty, shaderName));
        _ = SendRequest(process, message.Method, message, HandleResponse(m =>
        {
            // A reply with a listening port calls onConnected with that port; a reply without one,
            // or the second handler, calls onFailure.
            return Deserialize<ConnectDebugSessionResponse>(m).Map(response => response.ListeningPort)
                .Match(onConnected, onFailure);
        }, _ => onFailure()));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Resolves breakpoint locations file by file, waits for them, then sends setBreakpoints for
    /// the given debug connection port.
    /// </summary>
    public Task SendBreakpoints(ILanguageServerProcess process, int connectionPort,
        ConcurrentBag<Breakpoint> breakpoints)
    {
        var breakpointLocationMap =
            new ConcurrentDictionary<string, ImmutableArray<Messages.OnlineMode.BreakpointLocation>>();

        // Breakpoints are grouped by FilePath, and each breakpoint in a group gets its own
        // debug/breakpointLocations request; BreakpointLocationMapResponse stores the answer under
        // the file path. requestsCount counts the groups that had a process to send on.
        var requestsCount = breakpoints.GroupBy(breakpoint => breakpoint.FilePath).Select(group =>
            {
                return _languageServerProcess
                    .Map(proc => (proc, breakpointLocationMap))
                    .Bind(tuple => group.ToImmutableArray().MapAsync(breakpoint =>
                    {
                        return SendRequest(tuple.proc, "debug/breakpointLocations",
                            new BreakpointLocationParams(breakpoint.FilePath, breakpoint.Location.Line),
                            HandleResponse(BreakpointLocationMapResponse(breakpointLocationMap, breakpoint), _ => new { }, 1, 0)).ConfigureAwait(false);
                    }));
            }).Where(task => task.IsSome).Length();

        // Blocks the calling thread, checking every 50 ms until the map holds requestsCount
        // entries. With breakpoints in three files, it waits for three entries.
        while (requestsCount != breakpointLocationMap.Count)
        {
            Thread.Sleep(50);
        }

        // Each breakpoint is paired with the locations found for its file and sent with
        // identifiers built from an empty uri and connectionPort.
        _ = SendRequest(process, "setBreakpoints",
            new SetBreakpointParams(breakpoints.Select(breakpoint =>
                    new Messages.OnlineMode.BreakpointLocation(breakpointLocationMap[breakpoint.FilePath],
                        breakpoint.Location)),
                new DebugSessionIdentifiers(CreateUri(""), connectionPort)), HandleResponse(m => new { }, _ => new { }));

        Task Ignore() => Task.CompletedTask;
        return Ignore();
    }

    /// <summary>
    /// Sends createTransaction for each port through the stored process, then calls
    /// onTransactionCreated with the same ports without waiting for the replies.
    /// </summary>
    public Task CreateDebugTransaction(ILanguageServerProcess process, ConcurrentBag<int> connectionPorts,
        Action<ConcurrentBag<int>> onTransactionCreated)
    {
        // Select is lazy, so the requests are issued only as Length() walks it; the count itself
        // is discarded.
        _ = connectionPorts.Select(port => _languageServerProcess.Map(process => SendRequest(process, "createTransaction",
            new CreateTransactionParams(port),
            HandleResponse(m => Deserialize<CreateTransactionResponse>(m).Map(response => response.Port)
                .ThrowIfNone(), _ => Task.CompletedTask)))).Length();

        // The callback receives the ports that were passed in, not the ports decoded from the
        // replies.
        onTransactionCreated(connectionPorts);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates a transaction for each breakpoint listening port, then sends all breakpoints to
    /// every port and blocks in Task.WaitAll until those sends finish. With no process it does
    /// nothing.
    /// </summary>
    public Task ApplyBreakpoints(ConcurrentBag<Breakpoint> breakpoints)
    {
        _ = _languageServerProcess.Tap(process => CreateDebugTransaction(process,
            breakpoints.Select(breakpoint => breakpoint.ListeningPort).ToConcurrentBag(), connectionPorts =>
            {
                var parallelTasks = connectionPorts.Select(connectionPort =>
                    SendBreakpoints(process, connectionPort, breakpoints));
                Task.WaitAll(parallelTasks.ToArray());
            }));

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs a long-running loop that polls the server with registerShaderDebugMessage while
    /// _isInitialized is true. Each decoded ServiceMessage goes to Handler and is confirmed
    /// afterwards.
    /// </summary>
    public Task StartFetchingShaderStateAsRoutine(ILanguageServerProcess process)
    {
        // StartNew with an async lambda gives a Task<Task>. The task returned here completes when
        // the lambda first awaits, while the loop continues in the inner task.
        return Task.Factory.StartNew(async () =>
        {
            // One message is built once and reused for every poll, so its RequestHandleKey stays
            // the same AgentId.
            var message = RegisterShaderDebugMessageResponse();

            while (this._isInitialized)
            {
                // Each poll is awaited before the loop repeats, so the polls run one after
                // another.
                await SendRequest(process, message.Method, message, HandleResponse(m =>
                {
                    FunctionalProgramming.Extensions.OptionTaskExtensions.Map(Deserialize<ServiceMessage>(m)
                            .Map(Handler))
                        .Tap(task =>
                        {
                            task.ContinueWith(t =>
                            {
                                // A confirmation is sent only if the agent is still initialized
                                // and the polling message has a handle key.
                                if (t.IsCompleted && _isInitialized && message.RequestHandleKey.HasValue)
                                {
                                    SendConfirmRequestAsync(process, message.RequestHandleKey.Unwrap());
                                }
                            });
                        }).Invoke();

                    // The handler returns an empty array; the real work happens in Handler and its
                    // continuation.
                    return ImmutableArray<string>.Empty;
                }, _ => ImmutableArray<string>.Empty));
            }
        }, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Sends the registerShaderDebugMessageConfirm method with identifiers made of an empty uri and
    /// no port. The handle key is only passed to the message builder, whose Method is used.
    /// </summary>
    public Task SendConfirmRequestAsync(ILanguageServerProcess process, string requestHandleKey)
    {
        return SendRequest(process, RegisterShaderDebugMessageConfirm(Some(requestHandleKey)).Method,
            new DebugSessionIdentifiers(CreateUri(string.Empty), None<int>()), HandleResponse(m => m,
                _ => ImmutableArray<string>.Empty));
    }

    private static RequestMessage RegisterShaderDebugMessageConfirm(Option<string> handleKey)
    {
        var request = new RequestMessage
        {
            Method = "registerShaderDebugMessageConfirm",
            Id = handleKey.HasValue ? None<int?>() : None<int?>()
        };

        return request;
    }

    /// <summary>
    /// Sends continue with identifiers made of an empty uri and no port, and returns a completed
    /// task without awaiting the reply.
    /// </summary>
    public Task ContinueExecutionBackendAction(ILanguageServerProcess process, ContinueFirstExecutionAction executionAction)
    {
        _ = SendRequest(process, "continue",
            new DebugSessionIdentifiers(CreateUri(string.Empty), None<int>()), HandleResponse(m => m,
                _ => ImmutableArray<string>.Empty));

        Task Ignore() => Task.CompletedTask;
        return Ignore();

    }
}
