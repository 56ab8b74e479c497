/*
 * Command asking for the document with the given URN, belonging to a project component, to be
 * activated or opened; the outcome goes to the base command's success or optional failure
 * callback.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;
using UniformResourceName;

namespace Application.Messages
{
    public sealed class ActivateOrOpenTab : Command<Unit>
    {
        public ActivateOrOpenTab(Guid projectComponentUId, Urn documentUrn, Func<Unit, Task> onSuccess, Func<Task> onFailure = null)
            : base(onSuccess, onFailure)
        {
            ProjectComponentUId = projectComponentUId;
            DocumentUrn = documentUrn;
        }

        public Guid ProjectComponentUId { get; }

        public Urn DocumentUrn { get; }
    }
}
