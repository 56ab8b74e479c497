/*
 * Published by the language-server proxy when the language server reports a suspended thread:
 * the file and range where it stopped and the task it belongs to.
 */
using MessageBus;

namespace LanguageServerProxy.Bus.Messages.Events;

public sealed class DebuggerSuspendedEvent : Event
{
    public string FilePath { get; init; }

    public string TaskName { get; init; }

    public Range Range { get; init; }
}
