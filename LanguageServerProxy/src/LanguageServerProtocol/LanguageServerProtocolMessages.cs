/*
 * Defines the JSON-RPC 2.0 message shapes that the proxy writes to and reads from the language
 * server, serialized with System.Text.Json. Types the proxy sends, such as requests, initialize
 * parameters and document parameters, take their values through constructors and expose get-only
 * members. Types read back from the server, such as responses, capabilities, completion lists and
 * semantic tokens, use init or required members so the deserializer can fill them. Each wire name
 * is fixed by JsonPropertyName, so the C# member names never reach the JSON. Parameter objects go
 * into the params slot of a RequestMessage or NotificationMessage, and a ResponseMessage carries
 * the Id of the request it answers.
 */
using AgentModel.Implementations;
using LanguageServerProxy.Messages;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace LanguageServerProxy.LanguageServerProtocol
{
    /// <summary>
    /// Represents a Parameter of the RequestMessage
    /// </summary>
    internal readonly struct RequestMessage
    {
        /// <summary>
        /// Always "2.0", set by the only constructor. JsonInclude is needed because
        /// System.Text.Json skips fields unless they are marked or fields are enabled in the
        /// options.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("jsonrpc")]
        internal readonly string JsonRpcVersion;

        /// <summary>
        /// Id of the Request
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("id")]
        internal int Id { get; }

        /// <summary>
        /// Method of Request
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("method")]
        internal string Method { get; }

        /// <summary>
        /// Parameters for method
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("params")]
        internal object? Parameters { get; }

        /// <summary>
        /// Parameters is typed object, so any of the params classes below can be passed.
        /// System.Text.Json writes an object-typed value using its runtime type, so that class's
        /// JsonPropertyName mappings apply. Null is allowed for methods that take no parameters.
        /// </summary>
        internal RequestMessage(int id, string method, object? parameters)
        {
            JsonRpcVersion = "2.0";
            Id = id;
            Method = method;
            Parameters = parameters;
        }
    }

    /// <summary>
    /// A JSON-RPC notification: unlike RequestMessage it has no id, so the server sends no response
    /// to it. Deadline and OnExpired come from ITimeToLive and are marked JsonIgnore, so they stay
    /// inside the proxy and never appear in the serialized message.
    /// </summary>
    public class NotificationMessage : ILanguageServerMessage, ITimeToLive
    {
        /// <summary>
        /// Method of Request
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("method")]
        internal string Method { get; }

        /// <summary>
        /// Parameters for method
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("params")]
        public object Parameters { get; }


        /// <summary>
        /// Only stores the values. Nothing in this class invokes OnExpired or compares against
        /// Deadline.
        /// </summary>
        public NotificationMessage(
            string method,
            object parameters,
            Func<Task> onExpired,
            long deadline
        )
        {
            Method = method;
            Parameters = parameters;
            Deadline = deadline;
            OnExpired = onExpired;
        }

        /// <summary>
        /// A field initializer, so every instance writes "2.0". Like the RequestMessage field, it
        /// needs JsonInclude to be serialized.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("jsonrpc")]
        internal readonly string JsonRpcVersion = "2.0";

        /// <inheritdoc />
        [JsonIgnore]
        public long Deadline { get; }

        /// <inheritdoc />
        [JsonIgnore]
        public Func<Task> OnExpired { get; }
    }

    /// <summary>
    /// Response Message
    /// </summary>
    public class ResponseMessage : ILanguageServerMessage
    {
        /// <summary>
        /// Init accessors let the deserializer set these members after the parameterless
        /// constructor has run.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("id")]
        public int Id { get; init; }

        /// <summary>
        /// Because Result is typed object, deserialization yields a JsonElement rather than a typed
        /// result. A caller must convert it to the expected type, for example InitializeResult or
        /// CompletionList.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("result")]
        public object? Result { get; init; }

        /// <summary>
        /// Set when the server reports a failure. It stays null on a successful response, where the
        /// outcome is in Result.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("error")]
        public ResponseError? Error { get; init; }

        [JsonInclude]
        [JsonPropertyName("jsonrpc")]
        public readonly string JsonRpcVersion = "2.0";

        /// <summary>
        /// A parameterless constructor lets System.Text.Json create the object before it sets the
        /// init members. Id 0 and a null Result remain when the JSON lacks those properties.
        /// </summary>
        public ResponseMessage()
        {
            Id = 0;
            Result = null;
        }
    }

    /// <summary>
    /// Response Error
    /// </summary>
    public sealed class ResponseError
    {
        [JsonInclude]
        [JsonPropertyName("code")]
        public int Code { get; init; }

        [JsonInclude]
        [JsonPropertyName("message")]
        public string? Message { get; init; }

        /// <summary>
        /// Optional extra information about the error. When present it is read as a JsonElement,
        /// because it is typed object.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("data")]
        public object? Data { get; init; }
    }

    /// <summary>
    /// Parameters of the initialize request, which opens a session. The server answers it with an
    /// InitializeResult.
    /// </summary>
    internal sealed class InitializeParams
    {
        [JsonInclude]
        [JsonPropertyName("processId")]
        internal int ProcessId { get; }

        [JsonInclude]
        [JsonPropertyName("clientInfo")]
        internal EndPointInfo? ClientInfo { get; }

        [JsonInclude]
        [JsonPropertyName("rootUri")]
        internal string? RootUri { get; }

        [JsonInclude]
        [JsonPropertyName("capabilities")]
        internal ClientCapabilities ClientCapabilities { get; }

        /// <summary>
        /// rootUri may be null, which the protocol reads as no workspace folder being open.
        /// clientInfo is optional and defaults to null.
        /// </summary>
        internal InitializeParams(
            int processId,
            string? rootUri,
            ClientCapabilities clientCapabilities,
            EndPointInfo? clientInfo = null
        )
        {
            ProcessId = processId;
            ClientInfo = clientInfo;
            RootUri = rootUri;
            ClientCapabilities = clientCapabilities;
        }
    }

    public sealed class InitializeResult
    {
        /// <summary>
        /// Required, so deserializing a result without a capabilities property throws instead of
        /// leaving the member null.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("capabilities")]
        public required ServerCapabilities ServerCapabilities { get; init; }

        [JsonInclude]
        [JsonPropertyName("serverInfo")]
        internal EndPointInfo? ServerInfo { get; init; }
    }

    /// <summary>
    /// Used in both directions: it is sent as clientInfo and read back as serverInfo.
    /// JsonConstructor makes the deserializer build it through the constructor, matching the name
    /// and version parameters to the JSON properties by name.
    /// </summary>
    internal sealed class EndPointInfo
    {
        [JsonInclude]
        [JsonPropertyName("name")]
        internal string Name { get; }

        [JsonInclude]
        [JsonPropertyName("version")]
        internal string Version { get; }

        [JsonConstructor]
        internal EndPointInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }
    }

    /// <summary>
    /// Only the capabilities the proxy uses are mapped, and any other properties the server sends
    /// are skipped while reading. A null member means the server did not advertise that feature.
    /// </summary>
    public sealed class ServerCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("semanticTokensProvider")]
        internal SemanticTokensOptions? SemanticTokens { get; init; }

        [JsonInclude]
        [JsonPropertyName("experimental")]
        internal object? Experimental { get; init; }

        [JsonInclude]
        [JsonPropertyName("completionProvider")]
        internal CompletionOptions? CompletionProvider { get; init; }
    }

    /// <summary>
    /// The full document text travels in TextDocumentItem only when a document is opened. The
    /// change, close, completion and token messages identify the document without sending its text
    /// again.
    /// </summary>
    internal sealed class DidOpenTextDocumentParams
    {
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentItem TextDocument { get; }

        internal DidOpenTextDocumentParams(TextDocumentItem textDocument)
        {
            TextDocument = textDocument;
        }
    }

    /// <summary>
    /// Sends only the identifier, because the server already holds the text from the open
    /// notification.
    /// </summary>
    internal sealed class DidCloseTextDocumentParams
    {
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentIdentifier TextDocument { get; }

        internal DidCloseTextDocumentParams(TextDocumentIdentifier textDocument)
        {
            TextDocument = textDocument;
        }
    }

    /// <summary>
    /// Has no range, so the server is asked for the tokens of the whole document.
    /// </summary>
    internal sealed class SemanticTokensParams
    {
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentIdentifier TextDocument { get; }

        internal SemanticTokensParams(TextDocumentIdentifier textDocument)
        {
            TextDocument = textDocument;
        }
    }

    internal sealed class SemanticTokens
    {
        [JsonInclude]
        [JsonPropertyName("resultId")]
        internal string? ResultId { get; init; }

        [JsonInclude]
        [JsonPropertyName("data")]
        internal required uint[] Tokens { get; init; }
    }

    internal sealed class SemanticTokensOptions
    {
        [JsonInclude]
        [JsonPropertyName("legend")]
        internal required SemanticTokensLegend Legend { get; init; }
    }

    /// <summary>
    /// The order of both arrays matters, because the integers in SemanticTokens.Tokens are
    /// positions in them and not names.
    /// </summary>
    internal sealed class SemanticTokensLegend
    {
        [JsonInclude]
        [JsonPropertyName("tokenTypes")]
        internal required ImmutableArray<string> TokenTypes { get; init; }

        [JsonInclude]
        [JsonPropertyName("tokenModifiers")]
        internal required ImmutableArray<string> TokenModifiers { get; init; }
    }

    internal sealed class ClientCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentClientCapabilities TextDocumentClientCapabilities { get; }

        [JsonInclude]
        [JsonPropertyName("experimental")]
        internal ExperimentalFunctions? ExperimentalFunctions { get; }

        internal ClientCapabilities(
            TextDocumentClientCapabilities textDocumentClientCapabilities,
            ExperimentalFunctions? experimentalFunctions = null
        )
        {
            TextDocumentClientCapabilities = textDocumentClientCapabilities;
            ExperimentalFunctions = experimentalFunctions;
        }
    }

    /// <summary>
    /// Sent under capabilities.experimental, which the protocol leaves open for server-specific
    /// options. completeSnippetsAsText is not a standard protocol field.
    /// </summary>
    internal sealed class ExperimentalFunctions
    {
        [JsonInclude]
        [JsonPropertyName("completeSnippetsAsText")]
        internal bool CompleteSnippetsAsText { get; }

        /// <summary>
        /// Tells the server that the client uses the debug/* online-mode methods.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("onlineModeSupport")]
        internal bool? OnlineModeSupport { get; }

        internal ExperimentalFunctions(bool completeSnippetsAsText = false, bool? onlineModeSupport = null)
        {
            CompleteSnippetsAsText = completeSnippetsAsText;
            OnlineModeSupport = onlineModeSupport;
        }
    }

    internal sealed class TextDocumentClientCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("synchronization")]
        internal TextDocumentSyncClientCapabilities? Synchronization { get; }

        [JsonInclude]
        [JsonPropertyName("semanticTokens")]
        internal SemanticTokensClientCapabilities? SemanticTokens { get; }

        [JsonInclude]
        [JsonPropertyName("completion")]
        internal CompletionClientCapabilities? Completion { get; }

        /// <summary>
        /// Every part is optional, and a null part states no support for that feature.
        /// </summary>
        internal TextDocumentClientCapabilities(
            CompletionClientCapabilities? completion = null,
            TextDocumentSyncClientCapabilities? synchronization = null,
            SemanticTokensClientCapabilities? semanticTokens = null
        )
        {
            Completion = completion;
            Synchronization = synchronization;
            SemanticTokens = semanticTokens;
        }
    }

    internal sealed class CompletionClientCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("completionItem")]
        internal CompletionItemCapabilities? CompletionItemCapabilities { get; }

        internal CompletionClientCapabilities(CompletionItemCapabilities? completionItemCapabilities)
        {
            CompletionItemCapabilities = completionItemCapabilities;
        }
    }

    internal sealed class CompletionItemCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("snippetSupport")]
        internal bool? SnippetSupport { get; }

        [JsonInclude]
        [JsonPropertyName("commitCharactersSupport")]
        internal bool? CommitCharactersSupport { get; }

        [JsonInclude]
        [JsonPropertyName("deprecatedSupport")]
        internal bool? DeprecatedSupport { get; }

        [JsonInclude]
        [JsonPropertyName("preselectSupport")]
        internal bool? PreselectSupport { get; }

        [JsonInclude]
        [JsonPropertyName("insertReplaceSupport")]
        internal bool? InsertReplaceSupport { get; }

        [JsonInclude]
        [JsonPropertyName("labelDetailsSupport")]
        internal bool? LabelDetailsSupport { get; }

        /// <summary>
        /// The nullable flags allow three states: true, false, or null when the capability is left
        /// unstated. With the defaults, every flag is null.
        /// </summary>
        internal CompletionItemCapabilities(
            bool? snippetSupport = null,
            bool? commitCharactersSupport = null,
            bool? deprecatedSupport = null,
            bool? preselectSupport = null,
            bool? insertReplaceSupport = null,
            bool? labelDetailsSupport = null
        )
        {
            SnippetSupport = snippetSupport;
            CommitCharactersSupport = commitCharactersSupport;
            DeprecatedSupport = deprecatedSupport;
            PreselectSupport = preselectSupport;
            InsertReplaceSupport = insertReplaceSupport;
            LabelDetailsSupport = labelDetailsSupport;
        }
    }

    internal sealed class SemanticTokensClientCapabilities
    {
        [JsonInclude]
        [JsonPropertyName("dynamicRegistration")]
        internal bool? DynamicRegistration { get; }

        [JsonInclude]
        [JsonPropertyName("requests")]
        internal Requests Requests { get; }

        [JsonInclude]
        [JsonPropertyName("tokenTypes")]
        internal ImmutableArray<string> TokenTypes { get; }

        [JsonInclude]
        [JsonPropertyName("tokenModifiers")]
        internal ImmutableArray<string> TokenModifiers { get; }

        [JsonInclude]
        [JsonPropertyName("formats")]
        internal ImmutableArray<string> Formats { get; }

        /// <summary>
        /// The three arrays must be initialized, for instance with
        /// ImmutableArray&lt;string&gt;.Empty, because a default ImmutableArray throws when the
        /// serializer enumerates it. The protocol defines "relative" as the format that matches the
        /// delta encoding in SemanticTokens.
        /// </summary>
        internal SemanticTokensClientCapabilities(
            Requests requests,
            ImmutableArray<string> tokenTypes,
            ImmutableArray<string> tokenModifiers,
            ImmutableArray<string> formats,
            bool? dynamicRegistration = null
        )
        {
            DynamicRegistration = dynamicRegistration;
            Requests = requests;
            TokenTypes = tokenTypes;
            TokenModifiers = tokenModifiers;
            Formats = formats;
        }
    }

    internal sealed class Requests
    {
        [JsonInclude]
        [JsonPropertyName("full")]
        internal bool? Full { get; }

        internal Requests(bool? full)
        {
            Full = full;
        }
    }


    internal sealed class CompletionParams
    {
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentIdentifier TextDocument { get; }

        [JsonInclude]
        [JsonPropertyName("position")]
        internal Position Position { get; }

        [JsonInclude]
        [JsonPropertyName("context")]
        internal CompletionContext? CompletionContext { get; }

        /// <summary>
        /// The context is optional. Without it the server cannot tell whether completion was
        /// invoked explicitly or by typing a character.
        /// </summary>
        internal CompletionParams(
            TextDocumentIdentifier textDocument,
            Position position,
            CompletionContext? completionContext = null
        )
        {
            TextDocument = textDocument;
            Position = position;
            CompletionContext = completionContext;
        }
    }

    internal sealed class CompletionContext
    {
        [JsonInclude]
        [JsonPropertyName("triggerKind")]
        internal CompletionTriggerKind TriggerKind { get; }

        [JsonInclude]
        [JsonPropertyName("triggerCharacter")]
        internal string? TriggerCharacter { get; }

        /// <summary>
        /// TriggerCharacter stays null unless one is passed. The protocol uses it only when
        /// TriggerKind reports a trigger character.
        /// </summary>
        internal CompletionContext(
            CompletionTriggerKind triggerKind,
            string? triggerCharacter = null
        )
        {
            TriggerKind = triggerKind;
            TriggerCharacter = triggerCharacter;
        }
    }

    /// <summary>
    /// Zero-based line and character offsets, and uint rules out negative values. By default the
    /// protocol counts characters in UTF-16 code units, so a surrogate-pair character before the
    /// cursor adds 2 to Character.
    /// </summary>
    internal sealed class Position
    {
        [JsonInclude]
        [JsonPropertyName("line")]
        internal required uint Line { get; init; }

        [JsonInclude]
        [JsonPropertyName("character")]
        internal required uint Character { get; init; }
    }

    internal sealed class CompletionList
    {
        /// <summary>
        /// Holds the JSON isIncomplete flag. True means the server's list is not complete, and
        /// typing further characters should lead to a new request rather than filtering of these
        /// items.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("isIncomplete")]
        internal bool IsComplete { get; init; }

        /// <summary>
        /// If the server omits items, the array keeps its default value, on which IsDefault is true
        /// and enumeration throws. The same holds for CompletionItem.Tags.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("items")]
        internal ImmutableArray<CompletionItem> Items { get; init; }
    }

    internal sealed class CompletionItem
    {
        /// <summary>
        /// Label is the only required member. Every other member stays null or default when the
        /// server omits it.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("label")]
        internal required string Label { get; init; }

        [JsonInclude]
        [JsonPropertyName("labelDetails")]
        internal CompletionItemLabelDetails? LabelDetails { get; init; }

        [JsonInclude]
        [JsonPropertyName("kind")]
        internal CompletionItemKind? Kind { get; init; }

        [JsonInclude]
        [JsonPropertyName("tags")]
        internal ImmutableArray<CompletionItemTag> Tags { get; init; }

        [JsonInclude]
        [JsonPropertyName("detail")]
        internal string? Detail { get; init; }

        [JsonInclude]
        [JsonPropertyName("documentation")]
        internal string? Documentation { get; init; }

        [JsonInclude]
        [JsonPropertyName("preselect")]
        internal bool? Preselect { get; init; }

        [JsonInclude]
        [JsonPropertyName("sortText")]
        internal string? SortText { get; init; }

        [JsonInclude]
        [JsonPropertyName("filterText")]
        internal string? FilterText { get; init; }

        /// <summary>
        /// The protocol uses InsertText only when TextEdit is absent, and falls back to Label when
        /// both are missing. InsertTextFormat says whether the text is plain or a snippet with
        /// placeholders.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("insertText")]
        internal string? InsertText { get; init; }

        [JsonInclude]
        [JsonPropertyName("insertTextFormat")]
        internal InsertTextFormat? InsertTextFormat { get; init; }

        [JsonInclude]
        [JsonPropertyName("insertTextMode")]
        internal InsertTextMode? InsertTextMode { get; init; }

        [JsonInclude]
        [JsonPropertyName("textEdit")]
        internal TextEdit? TextEdit { get; init; }

        [JsonInclude]
        [JsonPropertyName("textEditText")]
        internal string? TextEditText { get; init; }

        /// <summary>
        /// Extra edits that are applied elsewhere in the document together with the main edit. The
        /// protocol requires that they do not overlap the main edit.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("additionalTextEdits")]
        internal ImmutableArray<TextEdit>? AdditionalTextEdits { get; init; }

        [JsonInclude]
        [JsonPropertyName("commitCharacters")]
        internal ImmutableArray<string>? CommitCharacters { get; init; }
    }

    internal sealed class CompletionItemLabelDetails
    {
        [JsonInclude]
        [JsonPropertyName("detail")]
        internal string? Detail { get; init; }

        [JsonInclude]
        [JsonPropertyName("description")]
        internal string? Description { get; init; }
    }

    internal sealed class Range
    {
        [JsonInclude]
        [JsonPropertyName("start")]
        internal required Position Start { get; init; }

        [JsonInclude]
        [JsonPropertyName("end")]
        internal required Position End { get; init; }
    }

    /// <summary>
    /// One class covers both edit shapes of the protocol. A plain edit uses Range, while an
    /// insert-replace edit uses InsertRange and ReplaceRange, which are read from "insert" and
    /// "replace". The protocol fills either Range or that pair.
    /// </summary>
    internal sealed class TextEdit
    {
        [JsonInclude]
        [JsonPropertyName("range")]
        internal Range? Range { get; init; }

        [JsonInclude]
        [JsonPropertyName("newText")]
        internal required string NewText { get; init; }

        [JsonInclude]
        [JsonPropertyName("insert")]
        internal Range? InsertRange { get; init; }

        [JsonInclude]
        [JsonPropertyName("replace")]
        internal Range? ReplaceRange { get; init; }
    }

    /// <summary>
    /// TriggerCharacters lists the characters after which the client asks for completion on its
    /// own. ResolveProvider true means items can be filled in further by a later request.
    /// </summary>
    internal sealed class CompletionOptions
    {
        [JsonInclude]
        [JsonPropertyName("triggerCharacters")]
        internal ImmutableArray<string>? TriggerCharacters { get; init; }

        [JsonInclude]
        [JsonPropertyName("allCommitCharacters")]
        internal ImmutableArray<string>? AllCommitCharacters { get; init; }

        [JsonInclude]
        [JsonPropertyName("resolveProvider")]
        internal bool? ResolveProvider { get; init; }
    }

    /// <summary>
    /// Represents a parameter for an lsp method
    /// </summary>
    internal sealed class ListBindableVariablesParams
    {

        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal TextDocumentIdentifier TextDocument { get; }

        /// <summary>
        /// Carries only the document identifier, with no position or range.
        /// </summary>
        internal ListBindableVariablesParams(TextDocumentIdentifier textDocument)
        {
            TextDocument = textDocument;
        }
    }

    internal sealed class DidChangeTextDocumentParams
    {
        /// <summary>
        /// The version in the identifier must increase with each change, so the server can apply
        /// the changes in order.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("textDocument")]
        internal VersionedTextDocumentIdentifier TextDocument { get; }

        /// <summary>
        /// These events carry text and no range, which the protocol treats as a replacement of the
        /// whole document. With several events, each replaces the previous result, so only the last
        /// event's text remains.
        /// </summary>
        [JsonInclude]
        [JsonPropertyName("contentChanges")]
        internal ImmutableArray<TextDocumentContentChangeEvent> Changes { get; }

        internal DidChangeTextDocumentParams(
            VersionedTextDocumentIdentifier textDocument,
            ImmutableArray<TextDocumentContentChangeEvent> changes
        )
        {
            TextDocument = textDocument;
            Changes = changes;
        }
    }

    internal sealed class TextDocumentContentChangeEvent
    {
        [JsonInclude]
        [JsonPropertyName("text")]
        internal string Content { get; }

        /// <summary>
        /// Content holds the complete new text of the document, not a fragment or a diff.
        /// </summary>
        internal TextDocumentContentChangeEvent(string content)
        {
            Content = content;
        }
    }
}
