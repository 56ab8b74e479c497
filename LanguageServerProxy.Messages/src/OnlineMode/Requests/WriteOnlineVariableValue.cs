/*
 * Writes one prepared value to a listed variable.
 */
namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class WriteOnlineVariableValue : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public PreparedOnlineVariableData PreparedData { get; init; }

    public Func<Task> OnSuccessfully { get; init; }

    public Func<Task> OnFailure { get; init; }
}
