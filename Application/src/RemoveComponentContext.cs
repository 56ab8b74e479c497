/*
 * Carries the setting key that records whether to ask before a removal, the dialog text, and the
 * header that RemoveComponentService completes on every outcome.
 */
using AgentModel.Messages;

namespace Application;

public readonly struct RemoveComponentContext
{
    public string? ConfirmationSettingKey { get; }
    public string? DialogMessage { get; }
    public CompletionHeader Header { get; }

    public RemoveComponentContext(
        string? confirmationSettingKey,
        string? dialogMessage,
        CompletionHeader header)
    {
        ConfirmationSettingKey = confirmationSettingKey;
        DialogMessage = dialogMessage;
        Header = header;
    }
}
