/*
 * Asks ProjectTree (LoadProjectTreeQuery on the message bus) for the open project: its file and
 * its components with their names, kinds, files and, for tasks, the ordered program links. None
 * when no project is open or no answer comes within 10 s (logged).
 */
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace TaskManager.Application;

public sealed class ProjectTreeClient(IMessageBus messageBus, IAgent<LogMessage> logAgent)
{
    public static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(10);

    private readonly ReturnAddress _returnAddress = new(nameof(TaskManager));

    public async Task<Option<ProjectTreeResponse>> Load()
    {
        var answer = new TaskCompletionSource<ProjectTreeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        await messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response =>
            {
                answer.TrySetResult(response);
                return Task.CompletedTask;
            }))));

        try
        {
            var tree = await answer.Task.WaitAsync(AnswerTimeout);
            return tree.IsEmpty ? Prelude.None : tree;
        }
        catch (TimeoutException exception)
        {
            await logAgent.Send(new LogError(exception));
            return Prelude.None;
        }
    }
}
