/*
 * Command to add one child variable, given by its hash, under an owner variable within a
 * component.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class AddNewChildVariable : AggregateCommand
{
    public AddNewChildVariable(Guid ownerUId, Guid componentUId, string hash)
    {
        // The owner and component ids are rejected when they are Guid.Empty, but the hash is
        // stored unchecked, so a null or empty hash passes.
        if (ownerUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(ownerUId));
        }

        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }

        OwnerUId = ownerUId;
        ComponentUId = componentUId;
        Hash = hash;
    }

    public Guid OwnerUId { get; }
    public Guid ComponentUId { get; }
    public string Hash { get; }
}
