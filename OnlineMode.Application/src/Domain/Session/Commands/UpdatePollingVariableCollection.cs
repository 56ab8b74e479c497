/*
 * Command pairing owner variable ids with a specification that selects which of their variables
 * are polled.
 */
using System.Collections.Immutable;
using System.Linq;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UpdatePollingVariableCollection : AggregateCommand
{
    public UpdatePollingVariableCollection(ImmutableArray<Guid> ownerVariableUIds,
        ISpecification<Variable> specification)
    {
        // Throws when any owner id is Guid.Empty; an empty array passes, and the specification is
        // stored without a null check.
        if (ownerVariableUIds.Any(ownerUId => ownerUId == Guid.Empty))
        {
            throw new ArgumentException(null, nameof(ownerVariableUIds));
        }

        OwnerVariableUIds = ownerVariableUIds;
        PollingSpecification = specification;
    }

    public ImmutableArray<Guid> OwnerVariableUIds { get; }
    public ISpecification<Variable> PollingSpecification { get; }
}
