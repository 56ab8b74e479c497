/*
 * Asks the plug-in named by PluginUrn to remove the debugger marker from one of its components.
 * The channel given to the constructor is wrapped into the header the bridge replies through.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class RemoveDebuggerMarkerCommand(IMessageChannel<RemoveDebuggerMarkerResult> channel)
    : Command<ReturnAddressHeader<RemoveDebuggerMarkerResult>>(new ReturnAddressHeader<RemoveDebuggerMarkerResult>(channel))
{
    public Guid ComponentUId { get; init; }

    public Urn PluginUrn { get; init; }
}
