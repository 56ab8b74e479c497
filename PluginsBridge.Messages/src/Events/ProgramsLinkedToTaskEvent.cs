/*
 * Published when programs were linked to a task in a plug-in; the names and the execution
 * orders run in the same order.
 */
using System.Collections.Immutable;
using MessageBus;
using UniformResourceName;

namespace PluginsBridge.Messages.Events;

public sealed class ProgramsLinkedToTaskEvent(
    Guid taskComponentUId,
    ImmutableArray<string> programNames,
    Urn senderPluginUrn,
    ImmutableArray<int> programExecutionOrder,
    Guid projectId)
    : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public ImmutableArray<string> ProgramNames { get; } = programNames;

    public Urn SenderPluginUrn { get; } = senderPluginUrn;

    public ImmutableArray<int> ProgramExecutionOrder { get; } = programExecutionOrder;

    public Guid ProjectId { get; } = projectId;
}
