/*
 * Reply of the plug-ins bridge to ResetPluginsCommand; the flag is true when a plug-in failed to
 * reset.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class ResetPluginsResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
