/*
 * The task side's receiver of the editor messages the IDE forwards (IMessageConsumer). A program
 * linked to or unlinked from a task the plug-in holds by someone else than this plug-in (the
 * project tree) has the project taken over again, so the task gets the project's links. Other
 * messages are not for it and are ignored.
 */
using AgentModel;
using AgentModel.Contract;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using TaskManager.Application;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Infrastructure.Adapters;

internal sealed class TaskMessageAdapter(
    ProjectTreeSynchronizer synchronizer,
    IRepositoryAgent<TaskAggregate> tasks,
    IAgent<LogMessage> logAgent) : IMessageConsumer
{
    public Task Handle(object message) => message switch
    {
        ProgramsLinkedToTaskEvent e when e.SenderPluginUrn != Constants.TaskPluginUrn => TakeOverLinks(e.TaskComponentUId),
        ProgramUnlinkedFromTaskEvent e when e.SenderPluginUrn != Constants.TaskPluginUrn => TakeOverLinks(e.TaskComponentUId),
        _ => Task.CompletedTask
    };

    /// <summary>
    /// Runs apart from the delivery, which the IDE awaits: the synchronization asks ProjectTree.
    /// </summary>
    private async Task TakeOverLinks(Guid taskUId)
    {
        if (await tasks.Load(taskUId) is null)
            return;

        _ = Task.Run(async () =>
        {
            var synced = await synchronizer.Sync();
            if (synced.IsFailed)
                await logAgent.Send(new LogError(synced.Error));
        });
    }
}
