/*
 * Names the text of one channel of a component, as an inline code field edits it.
 */
namespace LanguageServerProxy.Messages;

public sealed class TextIdentifier(
    string componentId,
    string componentName,
    int channelId) : DocumentIdentifier
{
    public string ComponentId { get; } = componentId;

    public string ComponentName { get; } = componentName;

    public int ChannelId { get; } = channelId;
}
