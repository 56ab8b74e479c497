/*
 * Asks to rename the component with the given id; unlike the instance-name message, the
 * constructor takes the name first.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public class UpdateComponentName
    {
        public string NewName { get; }

        public Guid ComponentUId { get; }

        public UpdateComponentName(string newName, Guid componentUId)
        {
            NewName = newName;
            ComponentUId = componentUId;
        }
    }
}
