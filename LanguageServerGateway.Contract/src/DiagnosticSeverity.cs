/*
 * How serious a diagnostic is, in the order the language server protocol numbers them.
 */
namespace LanguageServerGateway.Contract;

public enum DiagnosticSeverity
{
    Error,
    Warning,
    Information,
    Hint
}
