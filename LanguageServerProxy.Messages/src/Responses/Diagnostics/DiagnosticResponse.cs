/*
 * Answer to DiagnosticsRequest: the diagnostics of the document.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.Responses.Diagnostics;

public sealed class DiagnosticResponse
{
    public ImmutableArray<DiagnosticMessage> DiagnosticMessages { get; init; }
}
