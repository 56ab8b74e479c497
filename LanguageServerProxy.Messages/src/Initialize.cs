/*
 * Starts the language server for the project's source folder and announces the semantic token
 * types the editor knows; OnInitialized gets the server's completion trigger characters and token
 * types.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages;

public sealed class Initialize : ILanguageServerMessage
{
    public string StFilesRootPath { get; init; }

    public ImmutableArray<string> TokenTypes { get; init; }

    public Func<(ImmutableArray<string> CompletionTriggerCharacters, ImmutableArray<string> TokenTypes), Task> OnInitialized { get; init; }
}
