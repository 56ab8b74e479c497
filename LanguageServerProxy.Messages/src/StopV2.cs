/*
 * Stops the language server and forgets its documents; OnStopped runs afterwards, also when no
 * server was running.
 */
namespace LanguageServerProxy.Messages;

public sealed class StopV2(Func<Task> onStopped) : ILanguageServerMessage
{
    public Func<Task> OnStopped { get; } = onStopped;
}
