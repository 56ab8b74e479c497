/*
 * Asks the plug-in named by PluginUrn to bring the debugger's current location into view. The
 * channel given to the constructor is wrapped into the header the bridge replies through.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class ShowDebuggerLocationCommand(IMessageChannel<ShowDebuggerLocationResult> channel)
    : Command<ReturnAddressHeader<ShowDebuggerLocationResult>>(new ReturnAddressHeader<ShowDebuggerLocationResult>(channel))
{
    public Urn PluginUrn { get; init; }
}
