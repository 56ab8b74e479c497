/*
 * Asks the project tree to show an error, a warning or the default state on a component node's
 * icon. The private constructor forces callers through the three factory methods. Each factory
 * builds the matching ProjectTreeNodeMessage, and error and warning titles default to null when
 * omitted.
 */
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class UpdateProjectTreeItemIcon
    {
        public Guid ComponentUId { get; }

        public ProjectTreeNodeMessage Message { get; }

        /// <summary>
        /// Kept private so that every instance pairs an id with a message built by one of the
        /// factories.
        /// </summary>
        private UpdateProjectTreeItemIcon(Guid componentUId, ProjectTreeNodeMessage message)
        {
            ComponentUId = componentUId;
            Message = message;
        }

        public static UpdateProjectTreeItemIcon WithError(Guid componentUId, string errorMessage, string? errorTitle = null)
        {
            return new UpdateProjectTreeItemIcon(componentUId, 
                ProjectTreeNodeMessage.AsError(errorMessage, errorTitle));
        }

        public static UpdateProjectTreeItemIcon WithWarning(Guid componentUId, string warningMessage, string? warningTitle = null)
        {
            return new UpdateProjectTreeItemIcon(componentUId, 
                ProjectTreeNodeMessage.AsWarning(warningMessage, warningTitle));
        }

        public static UpdateProjectTreeItemIcon AsDefault(Guid componentUId)
        {
            return new UpdateProjectTreeItemIcon(componentUId,
                ProjectTreeNodeMessage.AsDefault(string.Empty));
        }
    }
}
