/*
 * The channel a plug-in returns for one of its components when entering online mode; the
 * online-mode context writes that component's variable values into it.
 */
using System.Threading.Channels;
using EditorModule.Messages.OnlineMode;

namespace PluginsBridge.Messages;

public sealed class OnlineVariableChannel
{
    public Guid ComponentUId { get; init; }

    public Channel<OnlineVariable> Channel { get; init; }
}
