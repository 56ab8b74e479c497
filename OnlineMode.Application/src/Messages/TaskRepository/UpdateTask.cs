/*
 * Command naming a task by UId and carrying an update function to apply to its TaskAggregate, plus
 * a success callback. The failure callback and the domain event handler are optional and default
 * to null.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Task;

namespace OnlineMode.Application.Messages.TaskRepository
{
    internal sealed class UpdateTask : Command<Unit>
    {
        internal Guid TaskUId { get; }
        
        internal Func<TaskAggregate, Task> Update { get; }

        internal DomainEventHandler Handler { get; }

        public UpdateTask(Guid taskUId, Func<TaskAggregate , Task> update, 
            Func<Unit, Task> onSuccess, 
            Func<Task> onFailure = null,
            DomainEventHandler handler = null) : base(onSuccess, onFailure)
        {
            TaskUId = taskUId;
            Update = update;
            Handler = handler;
        }
    }
}
