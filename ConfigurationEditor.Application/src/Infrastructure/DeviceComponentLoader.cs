/*
 * Makes sure a configurator device of the project is loaded in the device controller before an
 * editor or a query works on it. A device is loaded from its component files (Open: repository
 * load, then registered with the coordinator and connected); when the caller does not know the
 * files, ProjectTree is asked for the open project's tree (LoadProjectTreeQuery) and the files of
 * the node with that id are taken. One load at a time, so two callers never open the same file
 * twice.
 */
using System.Collections.Immutable;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Messages.Commands;
using MessageBus;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;

namespace ConfigurationEditor.Application.Infrastructure;

internal sealed class DeviceComponentLoader(DeviceController controller, IMessageBus messageBus)
{
    /// <summary>
    /// How long ProjectTree may take to answer the tree query.
    /// </summary>
    public static readonly TimeSpan ProjectTreeTimeout = TimeSpan.FromSeconds(10);

    private readonly IReturnAddress _returnAddress = new ReturnAddress(nameof(ConfigurationEditor));
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// The loaded device of the component; null when it is not a device of the project or its file
    /// cannot be found. A file that cannot be read throws.
    /// </summary>
    public async Task<DeviceAggregate?> Ensure(Guid componentUId, ImmutableArray<string> fileNames = default)
    {
        if (controller.Find(componentUId) is DeviceAggregate loaded)
            return loaded;

        if (fileNames.IsDefaultOrEmpty)
            fileNames = await FilesFromProjectTree(componentUId);
        if (fileNames.IsDefaultOrEmpty || !File.Exists(fileNames[0]))
            return null;

        await _gate.WaitAsync();
        try
        {
            if (controller.Find(componentUId) is not DeviceAggregate)
                controller.Open(new OpenDeviceFromFileCommand { CorrelationId = componentUId, FileNames = fileNames });

            return controller.Find(componentUId) as DeviceAggregate;
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<ImmutableArray<string>> FilesFromProjectTree(Guid componentUId)
    {
        var answer = new TaskCompletionSource<ProjectTreeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        await messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response =>
            {
                answer.TrySetResult(response);
                return Task.CompletedTask;
            }))));

        var tree = await answer.Task.WaitAsync(ProjectTreeTimeout);
        return tree.Nodes.FirstOrDefault(node => node.UniqueId == componentUId)?.FileNames ?? ImmutableArray<string>.Empty;
    }
}
