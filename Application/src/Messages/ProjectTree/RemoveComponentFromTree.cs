/*
 * Asks the project tree to remove the node of the component with this id.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class RemoveComponentFromTree
    {
        public Guid ComponentUId { get; }

        public RemoveComponentFromTree(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
