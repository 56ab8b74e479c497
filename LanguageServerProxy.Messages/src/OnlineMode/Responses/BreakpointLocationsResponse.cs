/*
 * Answer to BreakpointLocationsRequest: every place of the requested files where a breakpoint can
 * be set.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Responses;

public sealed class BreakpointLocationsResponse
{
    public ImmutableArray<BreakpointLocation> Locations { get; init; }
}
