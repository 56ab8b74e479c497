/*
 * Query message asking for the program whose component UId is given.
 */
using System;

namespace OnlineMode.Application.Messages.ProjectRepository
{
    public sealed class LoadProgramByComponentUId
    {
        public Guid ComponentUId { get; }
        
        public LoadProgramByComponentUId(Guid componentUId)
        {
            ComponentUId = componentUId;
        }
    }
}
