/*
 * Fills a new editor tab with a component and remembers which tab shows which component. The work
 * runs off the UI thread: a component the plug-in has not loaded yet is looked up in ProjectTree
 * (its name, target component and project file) and loaded from its file or, without one, made
 * from the target (Load, which the tag import uses too); then the tab gets the component, its
 * parameters and variables. A failure goes to the error agent and is shown in the tab.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;
using StandardComponentEditor.Infrastructure;
using StandardComponentEditor.Infrastructure.Adapters;

namespace StandardComponentEditor.Application;

public interface IShowParametersInEditorService
{
    Task Handle(ShowParametersInEditor c);

    /// <summary>
    /// The tab that shows the component, null when none does.
    /// </summary>
    EditorPresenter? EditorOf(Guid componentUId);

    /// <summary>
    /// The component, loaded first when the plug-in has not loaded it yet.
    /// </summary>
    Task<Component> Load(Guid componentUId);

    void ForgetEditors();
}

internal sealed class ShowParametersInEditorService(
    IRepositoryAgent<Component> components,
    IRepositoryAgent<Parameter> parameters,
    [InjectAgent(InjectingAgentType.Repository)] IReplyAgent variables,
    ProjectTreeClient projectTree,
    IAddNewComponentService addNewComponent,
    IInitializeComponentFromFileService initializeComponentFromFile,
    IAgent<Exception> errorHandler) : IShowParametersInEditorService
{
    private readonly ConcurrentDictionary<Guid, EditorPresenter> _editors = new();

    public Task Handle(ShowParametersInEditor c)
    {
        _editors[c.ComponentUId] = c.Presenter;
        _ = Task.Run(() => Show(c));
        return Task.CompletedTask;
    }

    public EditorPresenter? EditorOf(Guid componentUId) => _editors.GetValueOrDefault(componentUId);

    public void ForgetEditors() => _editors.Clear();

    public async Task<Component> Load(Guid componentUId)
    {
        var component = await components.Ask<Option<Component>>(new GetComponent(componentUId));
        if (!component.IsSome)
        {
            var info = await projectTree.Find(componentUId);
            await (File.Exists(info.FileName)
                ? initializeComponentFromFile.Handle(new InitializeComponentFromFile(info))
                : addNewComponent.Handle(new AddNewComponent(info)));
            component = await components.Ask<Option<Component>>(new GetComponent(componentUId));
        }

        return component.Unwrap();
    }

    private async Task Show(ShowParametersInEditor c)
    {
        try
        {
            await c.Presenter.Show(await Load(c.ComponentUId),
                await parameters.Ask<ImmutableArray<Parameter>>(new GetParameters(c.ComponentUId)),
                await variables.Ask<ImmutableArray<Variable>>(new GetVariables(c.ComponentUId)));
        }
        catch (Exception exception)
        {
            await errorHandler.Send(exception);
            await c.Presenter.ShowError(exception.Message);
        }
    }
}
