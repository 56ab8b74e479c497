/*
 * Command carrying a function to apply to the Session, plus success and failure callbacks for the
 * base Command. The domain event handler is optional and stored as an Option.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Commands;

namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class UpdateSession : Command<Unit>
    {
        public Func<Session, Task> UpdateFunc { get; }

        public Option<DomainEventHandler> Handler { get; }

        public UpdateSession(Func<Session, Task> update, DomainEventHandler handler = null,
            Func<Unit, Task> onSuccess = null, Func<Task> onFailure = null) : base(onSuccess ?? (_ => Task.CompletedTask), onFailure)
        {
            Handler = handler;
            UpdateFunc = update;
        }
    }
}
