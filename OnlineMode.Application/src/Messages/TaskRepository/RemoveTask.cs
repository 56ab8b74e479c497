/*
 * Command naming the task to remove by its component UId, with success and failure callbacks
 * handed to the base Command.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Messages.TaskRepository
{
    internal sealed class RemoveTask : Command<Unit>
    {
        internal Guid TaskComponentUId { get; }
        internal RemoveTask(Guid taskComponentUId, Func<Unit, Task> onSuccess, Func<Task> onFailure) 
            : base(onSuccess, onFailure) 
            => TaskComponentUId = taskComponentUId;
    }
}
