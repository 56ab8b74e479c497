/*
 * Command carrying a whole TaskAggregate to create, plus success and failure callbacks that the
 * base Command holds; success receives Unit.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Task;

namespace OnlineMode.Application.Messages.TaskRepository
{
    internal sealed class CreateTask : Command<Unit>
    {
        internal TaskAggregate Task { get; }
        internal CreateTask(TaskAggregate task, Func<Unit, Task> onSuccess, Func<Task> onFailure) 
            : base(onSuccess, onFailure)
        {
            Task = task;
        }
    }
}
