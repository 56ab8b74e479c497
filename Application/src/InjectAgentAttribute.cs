/*
 * A Ninject constraint that accepts a binding only when its metadata, stored under this
 * attribute's full type name, holds the same agent type.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace Application
{
	public class InjectAgentAttribute : ConstraintAttribute
	{
		private readonly InjectingAgentType _type;

		public InjectAgentAttribute(InjectingAgentType agentType) => _type = agentType;

		public override bool Matches(IBindingMetadata metadata) => metadata.Has(this.GetType().FullName) && metadata.Get<InjectingAgentType>(this.GetType().FullName) == _type;
	}
}
