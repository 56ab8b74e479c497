/*
 * Asks the language server where breakpoints can be set in the given files.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.OnlineMode.Responses;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class BreakpointLocationsRequest : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public ImmutableArray<string> FileNames { get; init; }

    public Func<BreakpointLocationsResponse, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
