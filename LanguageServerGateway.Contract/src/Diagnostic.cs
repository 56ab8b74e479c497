/*
 * One problem the language server found in a control's text: its message and severity.
 */
namespace LanguageServerGateway.Contract;

public sealed class Diagnostic
{
    public string Message { get; init; }

    public DiagnosticSeverity Severity { get; init; }
}
