/*
 * Command carrying a function to apply to the Project, plus success and failure callbacks for the
 * base Command. An optional domain event handler is stored as an Option.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using OnlineMode.Application.Domain.Project;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Project.Commands;

namespace OnlineMode.Application.Messages.ProjectRepository
{
    internal class UpdateProject : Command<Unit>
    {
        public Func<Project, Task> Update { get; }

        public Option<DomainEventHandler> Handler { get; }

        public UpdateProject(Func<Project, Task> update, Func<Unit, Task> onSuccess, Func<Task> onFailure,
            DomainEventHandler handler = null) : base(onSuccess, onFailure)
        {
            Handler = handler;
            Update = update;
        }
    }
}
