/*
 * A Ninject constraint that accepts a binding only when its metadata, stored under this
 * attribute's full type name, holds the same agent type: it picks one of the IAgent bindings that
 * InjectModule tells apart by InjectingAgentType.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace ProjectTree.Application;

public class InjectAgentAttribute(InjectingAgentType agentType) : ConstraintAttribute
{
    public override bool Matches(IBindingMetadata metadata) =>
        metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == agentType;
}
