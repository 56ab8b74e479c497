/*
 * Asks the plug-in named by PluginUrn to mark where the debugger stopped in one of its
 * components. The channel given to the constructor is wrapped into the header the bridge replies
 * through.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class UpdateDebuggerLocationCommand(IMessageChannel<UpdateDebuggerLocationResult> channel)
    : Command<ReturnAddressHeader<UpdateDebuggerLocationResult>>(new ReturnAddressHeader<UpdateDebuggerLocationResult>(channel))
{
    public Guid ComponentUId { get; init; }

    public Urn PluginUrn { get; init; }

    public DocumentRange Range { get; init; }
}
