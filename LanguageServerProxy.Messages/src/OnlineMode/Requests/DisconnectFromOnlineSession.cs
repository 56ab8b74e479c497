/*
 * Closes an online session of the language server; OnDisconnected runs afterwards.
 */
namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class DisconnectFromOnlineSession : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public Func<Task> OnDisconnected { get; init; }
}
