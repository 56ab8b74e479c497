/*
 * The plug-in's two document factories. The IDE's dock opens a component's tab with the factory
 * whose DocumentUrn is the component's plug-in URN: urn:task_editor.plugin makes a task tab
 * (TaskPresenter), urn:task_manager_editor.plugin a task-manager tab (TaskManagerPresenter). Each
 * call makes a new presenter (a transient binding), which starts showing its component and is
 * returned at once; its content follows when the project has been taken over.
 */
using EditorModule.MessageSystem;
using Ninject;
using Ninject.Syntax;
using TaskManager.Application;
using UniformResourceName;

namespace TaskManager.Infrastructure.Adapters;

internal sealed class TaskDocumentFactory(IResolutionRoot resolutionRoot) : IDocumentFactoryV2
{
    public Urn DocumentUrn => Constants.TaskPluginUrn;

    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        var presenter = resolutionRoot.Get<TaskPresenter>();
        _ = presenter.Open(componentUId);
        return Task.FromResult<TabDocument>(presenter);
    }
}

internal sealed class TaskManagerDocumentFactory(IResolutionRoot resolutionRoot) : IDocumentFactoryV2
{
    public Urn DocumentUrn => Constants.TaskManagerPluginUrn;

    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        var presenter = resolutionRoot.Get<TaskManagerPresenter>();
        _ = presenter.Open(componentUId);
        return Task.FromResult<TabDocument>(presenter);
    }
}
