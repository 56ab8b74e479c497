/*
 * How serious a problem in the document diagnostics is.
 */
namespace LanguageServerProxy.Messages.Diagnostics;

public enum DiagnosticMessageSeverity
{
    Error,
    Warning,
    Information,
    Hint
}
