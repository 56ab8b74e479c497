/*
 * Reply to ResetExtensionsCommand: IsFailure is true when an extension plug-in could not be reset.
 */
using MessageBus;

namespace ExtensionsBridge.Messages.CommandResults;

public sealed class ResetExtensionsResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
