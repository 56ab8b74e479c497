/*
 * Message naming, by UId, the program component whose variables are to be removed.
 */
using System;

namespace OnlineMode.Application.Messages
{
    public sealed class RemoveProgramVariables
    {
        public Guid ComponentUId { get; }
        
        public RemoveProgramVariables(Guid programComponentUId) => 
            ComponentUId = programComponentUId;
    }
}
