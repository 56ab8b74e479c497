/*
 * Dispatches each incoming ILanguageServerMessage in Handle to the matching call on the current
 * language server process. It also supplies the helpers those calls share: JSON decoding into
 * options, request message builders and uri lookup. Nearly every arm first calls ThrowIfNone on
 * _languageServerProcess, so a message that arrives with no server attached throws instead of
 * being dropped. Background work started here, such as project compiles, breakpoint routines and
 * shader-state polling, is not awaited, and faults from it are sent to _logger.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.Requests;
using JsonElement = System.Text.Json.JsonElement;
using JsonSerializer = System.Text.Json.JsonSerializer;
using LanguageServerProxy.Messages.Responses.Diagnostics;
using LanguageServerProxy.Messages.Diagnostics;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

partial class LanguageServerProxy
{
    /// <summary>
    /// Decodes a reply into T. A null result gives None; otherwise the result's ToString text is
    /// parsed with JsonSerializer. A JSON null literal deserializes to null and throws
    /// InvalidOperationException instead of giving None.
    /// </summary>
    private static Option<T> Deserialize<T>(object result) =>
        result.AsOption()
            .Map(r => r.ToString())
            .Map(r => JsonSerializer.Deserialize<T>(r)
                      ?? throw new InvalidOperationException());

    /// <summary>
    /// Tests the arms in order and runs the process call that matches the message; anything
    /// unmatched falls through to the base agent.
    /// </summary>
    protected override Task Handle(ILanguageServerMessage message)
    {
        // Every arm except ShutdownRequest and the fallback calls ThrowIfNone, directly or inside
        // RequestSemanticTokens, so it throws when no server is attached. ShutdownRequest uses Tap
        // and does nothing without a process.
        return message switch
        {
            Launch(var connectedPort) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.SetConnectedSession(connectedPort)),
            SetConnectedSessionV2(var connectedPort) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.SetConnectedSession(connectedPort)),
            RequestProcess(var @ref) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestProcess(@ref)),
            RequestInitialize(var key, var documents, var ruleset, var vulkanInstance) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestInitialize(key, documents, ruleset, vulkanInstance)),
            RequestNewDocument(var uri) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestNewDocument(uri))
                    .Ignore(),
            AdditionalRequest =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(_ =>
                    {
                        // AdditionalRequest only checks that a process exists and then completes.
                        return Task.CompletedTask;
                    })
                    .Ignore(),
            RequestCompilerDiagnostics(var uris) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestCompilerDiagnostics(ImmutableArray.Create<DocumentUri>(uris))),
            RequestCompilerDiagnosticsCheckFile(var uri, _) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestCompilerDiagnosticsCheckFile(ImmutableArray.Create<DocumentUri>(uri))),
            DidSaveNotification(var uri) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.SendDidSave(uri)),
            ShutdownRequest =>
                _languageServerProcess
                    .Tap(process => process.RequestShutdown())
                    .Ignore(),
            RequestCompletionList(_, _, _, _,_) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestCompletionList((RequestCompletionList)message)),
            RequestCompletionListV2 requestCompletionListV2 =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestCompletionListV2(requestCompletionListV2)),
            CompletionListRequest request =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestCompletionListV2(request)),
            RequestDiagnostics(var stage) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.GetRequestDiagnostics(stage)),
            RequestPOI(var uri, var inRow, var atColumn) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestPOI(uri, inRow.ThrowIfNone(), atColumn.ThrowIfNone())),
            RequestSymbols(var uri) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.RequestSymbols(uri)),
            RequestShaderContent(var uri) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Tap(process => process.RequestShaderContent(uri)),
            RequestRedrawHighlight => RequestSemanticTokens(),
            InternalError(var err) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Tap(process => process.OnInternalError(err)),
            IProxyCompileProject proxy =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Tap(process =>
                    {
                        // The request is logged first, then sent from a separate task so Handle
                        // does not wait for the send. A faulted send has its inner exception
                        // logged.
                        _logger.Send((this, proxy, CreateProxyRequest(proxy.ConvertToRequestInfo())));

                        return Task.Factory.StartNew(async () =>
                        {
                            await process.SendNotifyMessage(CreateProxyRequest(proxy.ConvertToRequestInfo()), process);
                        }).Unwrap().ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                _logger.Send(t.Exception?.InnerException);
                            }
                        }, TaskScheduler.Default);
                    })
                    .Ignore(),
            GetVariablesRequest(var variableReference) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.GetVariablesRequest(variableReference)),
            GetChildrenVariablesRequest(var variableReference) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.GetChildrenVariablesRequest(variableReference)),
            GetReadValueRequest(var variableReference, var name) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.GetReadValueRequest(variableReference, name)),
            StartConnectionReply((var tempFile, var shaderName), var onConnected, var onFailure) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.StartConnectionReply(tempFile, shaderName, onConnected, onFailure))
                    .Ignore(),
            SendBreakpoints(var connectionPort, var breakpoints) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process => process.SendBreakpoints(connectionPort, breakpoints))
                    .Ignore(),
            ApplyBreakpoints(var breakpoints) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(_ =>
                    {
                        // The breakpoint routine is not awaited: Handle returns a completed task,
                        // and any fault is logged through _logger with its inner exception.
                        _ = breakpoints.ToImmutableArray().ApplyBreakpointsRoutine().ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                _logger.Send(t.Exception?.InnerException);
                            }
                        }, TaskScheduler.Default);

                        return Task.CompletedTask;
                    }),
            StartFetchingShaderStateAsRoutine(var isInDebugMode) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Bind(process =>
                    {
                        // isInDebugMode selects the subscription routine; otherwise the polling
                        // loop runs. Faults from polling are logged only while _isInitialized is
                        // true.
                        return isInDebugMode ? 
                            process.StartFetchingShaderStateSubscriptionAsRoutine()
                                .ContinueWith(t =>
                                {
                                    if (t.IsFaulted)
                                    {
                                        _logger.Send(t.Exception);
                                    }
                                }) :
                            process.StartFetchingShaderStateAsRoutine().ContinueWith(t =>
                            {
                                if (_isInitialized && t.IsFaulted)
                                {
                                    _logger.Send(t.Exception);
                                }
                            });
                    }),
            ContinueExecutionBackendAction(var action) =>
                _languageServerProcess
                    .ThrowIfNone()
                    .Map(process =>
                    {
                        return process.ContinueExecution(action);
                    }),
            _ => base.Handle(message)
        };
    }

    /// <summary>
    /// Requests semantic tokens again for the document of the debug session's last tokens, sending
    /// the changes recorded since their ResultId. Without stored tokens it returns a completed
    /// task; stored tokens with a null ResultId throw InvalidOperationException.
    /// </summary>
    private Task RequestSemanticTokens() =>
        _languageServerProcess.ThrowIfNone()
            .Map(proc => _debugSession.GetLastSemanticTokens().Map(v => (lastToken: v,
                changes: _debugSession.GetSemanticTokensChanges(v.ResultId ?? throw new InvalidOperationException()),
                proc)))
            .MapAsync(tuple => RequestSemanticTokens(tuple.proc,
                Application.Instance.Documents[tuple.lastToken.Id], tuple.lastToken, tuple.changes))
            .IfNone(Task.CompletedTask);

    /// <summary>
    /// Builds a request message with the given params, whose Id is always Some(AgentId), so every
    /// request made here carries the agent's id.
    /// </summary>
    private static RequestMessage CreateComplexRequestMessage<T>(string method, T @params)
    {
        var request = new RequestMessage
        {
            Method = method,
            Id = Some(AgentId),
            Params = @params
        };

        return request;
    }

    /// <summary>
    /// The polling message carries Some(AgentId) as its RequestHandleKey, which the polling loop
    /// checks before it sends a confirmation.
    /// </summary>
    private static RequestMessage RegisterShaderDebugMessageResponse()
    {
        var request = new RequestMessage
        {
            Method = "registerShaderDebugMessage",
            RequestHandleKey = Some(AgentId)
        };

        return request;
    }

    /// <summary>
    /// Maps a uri to the identifier-based uri that requests use. The result is None when there is
    /// no application instance or no document with that uri.
    /// </summary>
    private Option<string> FromUri(string uri) =>
        from application in Application.GetInstance()
        from doc in application.FindDocumentByUri(uri).AsOption()
        select CreateUri(doc.Identifier);
}
