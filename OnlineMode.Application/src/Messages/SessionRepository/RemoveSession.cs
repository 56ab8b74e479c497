/*
 * Message that removes the session, with every argument optional. The domain event handler is
 * stored as an Option, and the success and failure callbacks are held directly on the message and
 * stay null when left out.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class RemoveSession
    {
        public Option<DomainEventHandler> Handler { get; }
        
        public Func<Task>? OnSuccess { get; }
        
        public Func<Task>? OnFailure { get; }

        public RemoveSession(DomainEventHandler? handler = null, Func<Task>? onSuccess = null, Func<Task>? onFailure = null)
        {
            Handler = handler;
            OnSuccess = onSuccess;
            OnFailure = onFailure;
        }
    }
}
