/*
 * Raised by a plug-in when the user expanded variables of a component in online mode; names
 * the owner variables whose children are wanted.
 */
using System.Collections.Immutable;
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class OnlineVariableCollectionChangedEvent : Event
{
    public ImmutableArray<Guid> OwnerVariableUIds { get; init; }

    public Guid ComponentUId { get; init; }
}
