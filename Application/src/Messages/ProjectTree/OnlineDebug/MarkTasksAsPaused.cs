/*
 * Marks tasks as paused during online debugging, carrying the id of one task component.
 */
using System;

namespace Application.Messages.ProjectTree.OnlineDebug
{
    public sealed class MarkTasksAsPaused
    {
        public Guid TaskComponentUId { get; }

        public MarkTasksAsPaused(Guid taskComponentUId)
        {
            TaskComponentUId = taskComponentUId;
        }
    }
}
