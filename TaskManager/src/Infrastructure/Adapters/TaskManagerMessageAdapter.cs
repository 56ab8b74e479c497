/*
 * The task manager side's receiver of the editor messages the IDE forwards (IMessageConsumer). It
 * handles ResetCommand, which comes before another project is created or opened: the task
 * managers, tasks, programs and open tabs of the plug-in are forgotten. Other messages are not for
 * it and are ignored.
 */
using EditorModule.Messages.Commands;
using EditorModule.MessageSystem;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Adapters;

internal sealed class TaskManagerMessageAdapter(IResetAllService resetAll) : IMessageConsumer
{
    public Task Handle(object message) => message switch
    {
        ResetCommand => resetAll.Handle(new ResetAll()),
        _ => Task.CompletedTask
    };
}
