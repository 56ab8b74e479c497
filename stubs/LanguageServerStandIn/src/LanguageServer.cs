/*
 * The stand-in's method table. Requests are answered with a result or a JSON-RPC error;
 * notifications change state. It keeps the open documents (uri -> language id, version, text,
 * inline options) from didOpen/didChange/didClose and publishes diagnostics for unbalanced blocks
 * after each of them. "initialize" advertises the completion trigger characters "." and "(" and a
 * semantic token legend that echoes the token types the client offered. Completion offers ST
 * keywords, declared variables and types that start with the word before the position; semantic
 * tokens are keyword/type/variable/number/string/comment runs. The debug/* methods go to Debugger.
 */
using System.Text.Json.Nodes;

namespace LanguageServerStandIn;

internal sealed class Document(string uri, string languageId, int version, string text, JsonNode? inlineOptions)
{
    public string Uri { get; } = uri;
    public string LanguageId { get; } = languageId;
    public int Version { get; set; } = version;
    public string Text { get; set; } = text;
    public JsonNode? InlineOptions { get; } = inlineOptions;
}

/// <summary>A request that is answered with a JSON-RPC error instead of a result.</summary>
internal sealed class RpcException(int code, string message) : Exception(message)
{
    public const int MethodNotFound = -32601;
    public const int InvalidParams = -32602;
    public const int RequestFailed = -32803;

    public int Code { get; } = code;
}

internal sealed class LanguageServer
{
    private static readonly string[] DefaultTokenTypes = ["keyword", "type", "variable", "number", "string", "comment"];

    private readonly LspConnection _connection;
    private readonly Log _log;
    private readonly Lock _gate = new();
    private readonly Dictionary<string, Document> _documents = new(StringComparer.Ordinal);
    private readonly Debugger _debugger;
    private string[] _tokenTypes = DefaultTokenTypes;
    private bool _shutdownRequested;

    public LanguageServer(LspConnection connection, Log log)
    {
        _connection = connection;
        _log = log;
        _debugger = new Debugger(this, _gate, log);
    }

    public IReadOnlyDictionary<string, Document> Documents => _documents;

    /// <summary>The folder of the initialize request's rootUri: the project's folder.</summary>
    public string? RootPath { get; private set; }

    /// <summary>
    /// Handles one incoming message; returns the exit code once "exit" arrives, else null.
    /// Responses from the client (no method) are ignored.
    /// </summary>
    public int? Handle(JsonObject message)
    {
        var method = message["method"]?.GetValue<string>();
        if (method is null)
            return null;
        var parameters = message["params"];
        var id = message["id"];

        if (method == "exit")
            return _shutdownRequested ? 0 : 1;

        lock (_gate)
        {
            if (id is null)
            {
                try
                {
                    HandleNotification(method, parameters);
                }
                catch (Exception exception)
                {
                    _log.Write($"notification {method} failed: {exception.Message}");
                }

                return null;
            }

            // In this stub, a request that arrives before initialize or after shutdown is still
            // dispatched and answered like any other. The LSP specification has a server answer
            // such requests with an error instead: ServerNotInitialized (-32002) before initialize
            // and InvalidRequest (-32600) after shutdown.
            JsonObject response;
            try
            {
                response = new JsonObject
                {
                    ["jsonrpc"] = "2.0",
                    ["id"] = id.DeepClone(),
                    ["result"] = HandleRequest(method, parameters)
                };
            }
            catch (Exception exception)
            {
                var (code, text) = exception is RpcException rpc ? (rpc.Code, rpc.Message) : (-32603, exception.Message);
                response = new JsonObject
                {
                    ["jsonrpc"] = "2.0",
                    ["id"] = id.DeepClone(),
                    ["error"] = new JsonObject { ["code"] = code, ["message"] = text }
                };
            }

            _connection.Write(response);
        }

        return null;
    }

    public void SendNotification(string method, JsonNode parameters) =>
        _connection.Write(new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters });

    /// <summary>
    /// The text of an open document, else of the file the uri names, else empty.
    /// </summary>
    public string TextOf(string uri)
    {
        if (_documents.TryGetValue(uri, out var document))
            return document.Text;
        var path = UriToPath(uri);
        try
        {
            return path is not null && File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }
        catch (IOException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// "file:///C:/a/b.st" gives "C:/a/b.st"; "file:///home/u/a.st" and "file:////home/u/a.st"
    /// give "/home/u/a.st". Other schemes give null.
    /// </summary>
    public static string? UriToPath(string uri)
    {
        if (!uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            return null;
        var rest = Uri.UnescapeDataString(uri["file:".Length..]).TrimStart('/', '\\');
        return rest.Length > 1 && rest[1] == ':' ? rest : "/" + rest;
    }

    private JsonNode? HandleRequest(string method, JsonNode? p) => method switch
    {
        "initialize" => Initialize(p),
        "shutdown" => Shutdown(),
        "textDocument/completion" => Completion(p),
        "textDocument/semanticTokens/full" => SemanticTokens(p),
        "textDocument/diagnostic" => PullDiagnostics(p),
        _ when method.StartsWith("debug/", StringComparison.Ordinal) => _debugger.Handle(method, p),
        _ => throw new RpcException(RpcException.MethodNotFound, $"method not found: {method}")
    };

    private void HandleNotification(string method, JsonNode? p)
    {
        switch (method)
        {
            case "initialized":
                _log.Write("client initialized");
                break;
            case "textDocument/didOpen":
                DidOpen(p);
                break;
            case "textDocument/didChange":
                DidChange(p);
                break;
            case "textDocument/didClose":
                DidClose(p);
                break;
            case "workspace/didChangeWatchedFiles":
                _log.Write($"watched files changed: {p?["changes"]?.ToJsonString()}");
                break;
            default:
                _log.Write($"notification ignored: {method}");
                break;
        }
    }

    private JsonNode Initialize(JsonNode? p)
    {
        var offered = p?["capabilities"]?["textDocument"]?["semanticTokens"]?["tokenTypes"]?.AsArray()
            .Select(n => n?.GetValue<string>()).OfType<string>().ToArray();
        _tokenTypes = offered is { Length: > 0 } ? offered : DefaultTokenTypes;
        RootPath = UriToPath(p?["rootUri"]?.GetValue<string>() ?? string.Empty);
        _log.Write($"initialize from {p?["clientInfo"]?["name"]} pid {p?["processId"]}, root {p?["rootUri"]}");

        return new JsonObject
        {
            ["capabilities"] = new JsonObject
            {
                ["textDocumentSync"] = 1,
                ["completionProvider"] = new JsonObject
                {
                    ["triggerCharacters"] = new JsonArray(".", "("),
                    ["resolveProvider"] = false
                },
                ["semanticTokensProvider"] = new JsonObject
                {
                    ["legend"] = new JsonObject
                    {
                        ["tokenTypes"] = new JsonArray(_tokenTypes.Select(t => (JsonNode?)t).ToArray()),
                        ["tokenModifiers"] = new JsonArray()
                    },
                    ["full"] = true
                },
                ["diagnosticProvider"] = new JsonObject
                {
                    ["interFileDependencies"] = false,
                    ["workspaceDiagnostics"] = false
                }
            },
            ["serverInfo"] = new JsonObject { ["name"] = "castle", ["version"] = Program.Version }
        };
    }

    private JsonNode Shutdown()
    {
        _shutdownRequested = true;
        return new JsonObject();
    }

    private void DidOpen(JsonNode? p)
    {
        var item = p?["textDocument"] ?? throw new RpcException(RpcException.InvalidParams, "textDocument missing");
        var uri = item["uri"]!.GetValue<string>();
        _documents[uri] = new Document(
            uri,
            item["languageId"]?.GetValue<string>() ?? "st",
            item["version"]?.GetValue<int>() ?? 0,
            item["text"]?.GetValue<string>() ?? string.Empty,
            item["inlineOptions"]?.DeepClone());
        _debugger.DocumentChanged(uri);
        PublishDiagnostics(uri);
    }

    private void DidChange(JsonNode? p)
    {
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "uri missing");
        if (!_documents.TryGetValue(uri, out var document))
        {
            _log.Write($"didChange for a document that is not open: {uri}");
            return;
        }

        document.Version = p["textDocument"]?["version"]?.GetValue<int>() ?? document.Version + 1;
        // Full-text sync: the last change event without a range holds the whole text.
        foreach (var change in p["contentChanges"]?.AsArray() ?? [])
            if (change?["text"] is { } text)
                document.Text = text.GetValue<string>();
        _debugger.DocumentChanged(uri);
        PublishDiagnostics(uri);
    }

    private void DidClose(JsonNode? p)
    {
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "uri missing");
        _documents.Remove(uri);
        SendNotification("textDocument/publishDiagnostics", new JsonObject { ["uri"] = uri, ["diagnostics"] = new JsonArray() });
    }

    private void PublishDiagnostics(string uri) =>
        SendNotification("textDocument/publishDiagnostics", new JsonObject
        {
            ["uri"] = uri,
            ["version"] = _documents.TryGetValue(uri, out var document) ? document.Version : null,
            ["diagnostics"] = Diagnostics(uri)
        });

    private JsonNode PullDiagnostics(JsonNode? p)
    {
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "uri missing");
        return new JsonObject { ["kind"] = "full", ["items"] = Diagnostics(uri) };
    }

    private JsonArray Diagnostics(string uri) =>
        new(new StructuredText(TextOf(uri)).UnbalancedBlocks()
            .Select(problem => (JsonNode?)new JsonObject
            {
                ["range"] = Range(problem.Line, problem.Character, problem.Line, problem.Character + problem.Length),
                ["severity"] = 1,
                ["source"] = "castle",
                ["message"] = problem.Message
            }).ToArray());

    /// <summary>
    /// The word before the position is the filter. The position may also be an offset in the
    /// whole text on line 0, which is how inline documents are asked.
    /// </summary>
    private JsonNode Completion(JsonNode? p)
    {
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "uri missing");
        var line = p["position"]?["line"]?.GetValue<int>() ?? 0;
        var character = p["position"]?["character"]?.GetValue<int>() ?? 0;
        var source = new StructuredText(TextOf(uri));
        var text = source.Text.Replace("\r\n", "\n");
        var offset = source.OffsetOf(line, character);
        var start = offset;
        while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
            start--;
        var prefix = text[start..offset];
        var replaceRange = Range(line, Math.Max(0, character - prefix.Length), line, character);

        var items = new JsonArray();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        void Add(string label, int kind, string detail, string documentation)
        {
            if (!label.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || !seen.Add(label))
                return;
            items.Add(new JsonObject
            {
                ["label"] = label,
                ["labelDetails"] = new JsonObject { ["description"] = detail },
                ["kind"] = kind,
                ["detail"] = detail,
                ["documentation"] = documentation,
                ["insertText"] = label,
                ["insertTextFormat"] = 1,
                ["textEdit"] = new JsonObject { ["range"] = replaceRange.DeepClone(), ["newText"] = label }
            });
        }

        foreach (var declaration in source.Declarations)
            Add(declaration.Name, 6, declaration.Type, $"{declaration.Block} {declaration.Name} : {declaration.Type}");
        // Inline documents and other programs see the globals of every open document.
        foreach (var other in _documents.Values.Where(d => d.Uri != uri))
            foreach (var declaration in new StructuredText(other.Text).Declarations.Where(d => d.Block == "VAR_GLOBAL"))
                Add(declaration.Name, 6, declaration.Type, $"VAR_GLOBAL {declaration.Name} : {declaration.Type}");
        foreach (var type in source.TypeNames.Concat(_documents.Values.SelectMany(d => new StructuredText(d.Text).TypeNames)))
            Add(type, 7, "type", $"TYPE {type}");
        foreach (var type in StructuredText.ElementaryTypes)
            Add(type, 7, "elementary type", $"elementary type {type}");
        foreach (var keyword in StructuredText.Keywords)
            Add(keyword, 14, "keyword", $"keyword {keyword}");

        return new JsonObject { ["isIncomplete"] = false, ["items"] = items };
    }

    /// <summary>
    /// Relative 5-tuples (line delta, start delta, length, type index, modifiers) in document
    /// order; a run whose kind has no entry in the legend is left out.
    /// </summary>
    private JsonNode SemanticTokens(JsonNode? p)
    {
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "uri missing");
        var source = new StructuredText(TextOf(uri));
        var declaredTypes = new HashSet<string>(source.TypeNames, StringComparer.OrdinalIgnoreCase);
        var data = new JsonArray();
        int previousLine = 0, previousStart = 0;
        foreach (var token in source.Tokens)
        {
            var kind = token.Kind == TokenKind.Identifier && declaredTypes.Contains(token.Text) ? TokenKind.Type : token.Kind;
            var index = LegendIndex(kind);
            if (index < 0 || token.Length == 0)
                continue;
            var deltaLine = token.Line - previousLine;
            var deltaStart = deltaLine == 0 ? token.Character - previousStart : token.Character;
            data.Add(deltaLine);
            data.Add(deltaStart);
            data.Add(token.Length);
            data.Add(index);
            data.Add(0);
            previousLine = token.Line;
            previousStart = token.Character;
        }

        return new JsonObject { ["data"] = data };
    }

    private int LegendIndex(TokenKind kind)
    {
        string[] names = kind switch
        {
            TokenKind.Keyword => ["keyword"],
            TokenKind.Type => ["type", "class", "struct", "keyword"],
            TokenKind.Identifier => ["variable", "identifier", "property"],
            TokenKind.Number => ["number"],
            TokenKind.String => ["string"],
            TokenKind.Comment => ["comment"],
            _ => []
        };
        foreach (var name in names)
        {
            var index = Array.FindIndex(_tokenTypes, t => t.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                return index;
        }

        return -1;
    }

    public static JsonObject Range(int startLine, int startCharacter, int endLine, int endCharacter) => new()
    {
        ["start"] = new JsonObject { ["line"] = startLine, ["character"] = startCharacter },
        ["end"] = new JsonObject { ["line"] = endLine, ["character"] = endCharacter }
    };
}
