/*
 * Answer to RequestDiagnosticsCommand: the diagnostics of the document.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.Diagnostics;

namespace LanguageServerProxy.Messages.CommandResults;

public sealed class RequestDiagnosticsResult
{
    public ImmutableArray<DiagnosticMessage> DiagnosticMessages { get; init; }
}
