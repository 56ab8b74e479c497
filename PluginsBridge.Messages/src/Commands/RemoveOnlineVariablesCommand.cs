/*
 * Asks the plug-in named by PluginUrn to stop showing the given online variables of one of its
 * components. The channel given to the constructor is wrapped into the header the bridge replies
 * through.
 */
using System.Collections.Immutable;
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class RemoveOnlineVariablesCommand(IMessageChannel<RemoveOnlineVariablesResult> channel)
    : Command<ReturnAddressHeader<RemoveOnlineVariablesResult>>(new ReturnAddressHeader<RemoveOnlineVariablesResult>(channel))
{
    public Guid ComponentUId { get; init; }

    public Urn PluginUrn { get; init; }

    public ImmutableArray<Guid> VariableIds { get; init; }
}
