/*
 * Asks ProjectTree (LoadProjectTreeQuery on the message bus) for the open project and finds a
 * component in it: its name, its target component, the project's target and project file. Fails
 * when no answer comes within 10 s or the project has no such component.
 */
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using StandardComponentEditor.Application;

namespace StandardComponentEditor.Infrastructure;

public sealed class ProjectTreeClient(IMessageBus messageBus)
{
    private readonly ReturnAddress _returnAddress = new(nameof(StandardComponentEditor));

    public async Task<ProjectComponentInfo> Find(Guid componentUId)
    {
        var answer = new TaskCompletionSource<ProjectTreeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        await messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response => Task.FromResult(answer.TrySetResult(response))))));
        var tree = await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var node = tree.Nodes.FirstOrDefault(n => n.UniqueId == componentUId)
                   ?? throw new InvalidOperationException($"The open project has no component {componentUId}.");
        return new ProjectComponentInfo(node.UniqueId, node.Name, node.TargetComponentId, tree.TargetUId, tree.ProjectFileName);
    }
}
