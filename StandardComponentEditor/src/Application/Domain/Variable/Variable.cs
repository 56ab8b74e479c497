/*
 * A variable a standard component declares (name and IEC type); its channels can be linked to it.
 * VariableChanged says that the variables of a component changed (added, removed, rolled back).
 */
using AgentModel;

namespace StandardComponentEditor.Application.Domain.Variable;

public sealed class Variable(Guid componentUId, string name, string typeName) : Entity<Guid>
{
    public override Guid UniqueId { get; } = Guid.NewGuid();

    public Guid ComponentUId { get; } = componentUId;

    public string Name { get; } = name;

    public string TypeName { get; } = typeName;
}

public sealed class VariableChanged(Guid componentUId) : DomainEvent
{
    public Guid ComponentUId { get; } = componentUId;
}
