/*
 * Asks the project tree to cancel renaming of the component with this id.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public class CancelNameEditing
    {
        public Guid ComponentUId { get; }

        public CancelNameEditing(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
