/*
 * Command to add one root variable of a component, identified by its hash.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class AddNewRootVariable : AggregateCommand
{
    public AddNewRootVariable(Guid componentUId, string hash)
    {
        // Only the component id is checked; the hash is stored as given.
        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }

        ComponentUId = componentUId;
        Hash = hash;
    }

    public Guid ComponentUId { get; }
    public string Hash { get; }
}
