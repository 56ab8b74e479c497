/*
 * Marks the name of the component with the given id as synchronized again.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class MarkComponentNameAsSynced
    {
        public Guid ComponentUId { get; }

        public MarkComponentNameAsSynced(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
