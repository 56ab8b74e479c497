/*
 * Names one channel of a component whose text is completed; two locations with the same values are
 * the same document.
 */
namespace LanguageServerGateway.Contract;

public sealed record ChannelLocation(string ComponentId, string ComponentName, int ChannelId);
