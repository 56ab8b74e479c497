/*
 * How serious a problem in the diagnostics of an inline document is.
 */
namespace LanguageServerProxy.Messages.Responses.Diagnostics;

public enum DiagnosticMessageSeverity
{
    Error,
    Warning,
    Information,
    Hint
}
