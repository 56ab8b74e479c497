/*
 * Tests whether a variable belongs to the polled set for one component.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Immutable;
    using AgentModel;

    internal sealed class PollingSpecification : ISpecification<Variable>
    {
        private readonly ImmutableArray<Guid> _pollingOwnerVariableUIds;
        private readonly Guid _componentUId;

        public PollingSpecification(Guid componentUId, ImmutableArray<Guid> pollingOwnerVariableUIds)
        {
            _componentUId = componentUId;
            _pollingOwnerVariableUIds = pollingOwnerVariableUIds;
        }

        /// <summary>
        /// This is true when the component owns the variable, when the variable's owner id is in
        /// the list, or when its own id is in the list. For example, a variable owned elsewhere
        /// whose id is listed still passes.
        /// </summary>
        public bool IsSatisfied(Variable variable)
        {
            return variable.OwnerUId == _componentUId ||
                _pollingOwnerVariableUIds.Contains(variable.OwnerUId) ||
                _pollingOwnerVariableUIds.Contains(variable.VariableId);
        }
    }
}
