/*
 * One problem the language server found, as the diagnostics of an inline document carry it: where it is, how
 * serious it is and its text.
 */
namespace LanguageServerProxy.Messages.Responses.Diagnostics;

public sealed class DiagnosticMessage
{
    public Range Range { get; init; }

    public DiagnosticMessageSeverity Severity { get; init; }

    public string Message { get; init; }
}
