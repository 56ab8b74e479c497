/*
 * Connects the language server to the device's online session at the connection point;
 * OnSuccess gets the language server's session id.
 */
namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class ConnectToOnlineSession : ILanguageServerMessage
{
    public int DeviceSessionId { get; init; }

    public string ConnectionPoint { get; init; }

    public bool CanSuspendAtProject { get; init; }

    public bool CanSuspendAtLibrary { get; init; }

    public bool CanSuspendAtUnavailableSources { get; init; }

    public Func<int, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
