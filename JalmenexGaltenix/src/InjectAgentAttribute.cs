/*
 * Constraint attribute of the shell's constructor parameters: it picks, among the bindings of the
 * same interface, the one whose metadata holds this attribute's full type name with the given
 * InjectingAgentType (the program tags those bindings with that key and value). The same pattern
 * as Application.InjectAgentAttribute, with a key of its own.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace JalmenexGaltenix.Infrastructure;

public class InjectAgentAttribute : ConstraintAttribute
{
    private readonly InjectingAgentType _type;

    public InjectAgentAttribute(InjectingAgentType agentType) => _type = agentType;

    public override bool Matches(IBindingMetadata metadata) =>
        metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == _type;
}
