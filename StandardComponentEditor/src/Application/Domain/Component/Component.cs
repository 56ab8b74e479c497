/*
 * A standard component being edited: the project component (id and name), the target component it
 * was made from (its id and the target's id) and the file its parameters and variables are kept
 * in.
 */
using AgentModel;

namespace StandardComponentEditor.Application.Domain.Component;

public sealed class Component(Guid uniqueId, string name, string targetComponentId, string targetUId, string fileName)
    : AggregateRoot<Guid>
{
    public override Guid UniqueId { get; } = uniqueId;

    public string Name { get; } = name;

    public string TargetComponentId { get; } = targetComponentId;

    public string TargetUId { get; } = targetUId;

    public string FileName { get; } = fileName;
}
