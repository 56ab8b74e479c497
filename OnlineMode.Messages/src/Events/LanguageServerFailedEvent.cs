/*
 * Published when the language server did not carry out an online-mode request; holds the title
 * and text to show.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class LanguageServerFailedEvent(string header, string message) : Event
{
    public string Header { get; } = header;

    public string Message { get; } = message;
}
