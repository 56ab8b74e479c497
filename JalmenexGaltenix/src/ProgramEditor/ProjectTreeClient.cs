/*
 * The program editor's question to ProjectTree: the tree of the open project (LoadProjectTreeQuery),
 * answered on a single-message channel. The program editor reads from it the name and the source
 * file of a component, and the project file whose folder the language server works in. No answer
 * within half a minute fails the task.
 */
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

internal sealed class ProjectTreeClient(IMessageBus messageBus, IReturnAddress returnAddress)
{
    private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(30);

    public async Task<ProjectTreeResponse> Load()
    {
        var answer = new TaskCompletionSource<ProjectTreeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        await messageBus.Send(new LoadProjectTreeQuery(returnAddress.CreateHeader(
            returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response =>
            {
                answer.TrySetResult(response);
                return Task.CompletedTask;
            }))));
        return await answer.Task.WaitAsync(AnswerTimeout);
    }
}
