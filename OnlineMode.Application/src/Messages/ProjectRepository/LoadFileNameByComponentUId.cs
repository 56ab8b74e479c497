/*
 * Internal query message asking for the file name of the component with the given UId.
 */
using System;

namespace OnlineMode.Application.Messages.ProjectRepository
{
    internal sealed class LoadFileNameByComponentUId
    {
        public Guid ComponentUId { get; }

        public LoadFileNameByComponentUId(Guid componentUId) => 
            ComponentUId = componentUId;
    }
}
