/*
 * One problem the language server found, as the document diagnostics carry it: where it is, how
 * serious it is and its text.
 */
namespace LanguageServerProxy.Messages.Diagnostics;

public sealed class DiagnosticMessage
{
    public Range Range { get; init; }

    public DiagnosticMessageSeverity Severity { get; init; }

    public string Message { get; init; }
}
