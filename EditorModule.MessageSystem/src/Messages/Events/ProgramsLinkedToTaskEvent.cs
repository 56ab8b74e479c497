/*
 * Raised by a plug-in when programs were linked to a task; the names and the execution orders
 * run in the same order.
 */
using System.Collections.Immutable;
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProgramsLinkedToTaskEvent : Event
{
    public Guid TaskComponentUId { get; init; }

    public ImmutableArray<string> ProgramNames { get; init; }

    public ImmutableArray<int> ProgramExecutionOrder { get; init; }
}
