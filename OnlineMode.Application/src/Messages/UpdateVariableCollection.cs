/*
 * Message naming a component by UId, together with an immutable array of owner variable UIds,
 * whose variable collection is to be updated.
 */
using System;
using System.Collections.Immutable;

namespace OnlineMode.Application.Messages
{
    public sealed class UpdateVariableCollection
    {
        public ImmutableArray<Guid> OwnerVariableUIds { get; }
        
        public Guid ComponentUId { get; }
        
        public UpdateVariableCollection(ImmutableArray<Guid> ownerVariableUIds, Guid componentUId)
        {
            OwnerVariableUIds = ownerVariableUIds;
            ComponentUId = componentUId;
        }
    }
}
