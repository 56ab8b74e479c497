/*
 * Published when the user expanded variables of a component in online mode; names the owner
 * variables whose children are wanted.
 */
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class OnlineVariableCollectionChangedEvent(ImmutableArray<Guid> ownerVariableUIds, Guid componentUId) : Event
{
    public ImmutableArray<Guid> OwnerVariableUIds { get; } = ownerVariableUIds;

    public Guid ComponentUId { get; } = componentUId;
}
