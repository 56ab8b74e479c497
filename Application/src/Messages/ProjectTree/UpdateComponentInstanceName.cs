/*
 * Asks to set a new instance name for the component with the given id; the constructor takes the
 * id first, then the name.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public class UpdateComponentInstanceName
    {
        public Guid ComponentUId { get; }

        public string NewInstanceName { get; }

        public UpdateComponentInstanceName(Guid componentUId, string newInstanceName)
        {
            NewInstanceName = newInstanceName;
            ComponentUId = componentUId;
        }
    }
}
