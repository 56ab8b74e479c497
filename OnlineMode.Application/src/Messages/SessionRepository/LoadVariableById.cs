/*
 * Query message asking for a single variable, identified by its Guid.
 */
using System;

namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadVariableById
    {
        public Guid VariableId { get; }
        
        public LoadVariableById(Guid variableId) => 
            VariableId = variableId;
    }
}
