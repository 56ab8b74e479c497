/*
 * Marks the name of the component with the given id as not synchronized.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class MarkComponentNameAsUnsynced
    {
        public Guid ComponentUId { get; }

        public MarkComponentNameAsUnsynced(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
