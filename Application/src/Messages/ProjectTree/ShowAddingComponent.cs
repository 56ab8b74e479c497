/*
 * Asks the project tree to show a new component being added under a parent. It carries the new and
 * parent component ids, the template name, the target component id, the display name and the
 * sending agent. The internal constructor means only this assembly can create it.
 */
using AgentModel.Contract;
using System;

namespace Application.Messages.ProjectTree
{
    public sealed class ShowAddingComponent
    {
        internal ShowAddingComponent(Guid newComponentUId, Guid parentComponentUId, string templateName,
            string targetComponentId, string displayName, IAgent sender)
        {
            ParentComponentUId = parentComponentUId;
            TemplateName = templateName;
            TargetComponentId = targetComponentId;
            DisplayName = displayName;
            Sender = sender;
            NewComponentUId = newComponentUId;
        }

        public Guid NewComponentUId { get; }

        public Guid ParentComponentUId { get; }

        public string TemplateName { get; }

        public string TargetComponentId { get; }

        public string DisplayName { get; }

        public IAgent Sender { get; }
    }
}
