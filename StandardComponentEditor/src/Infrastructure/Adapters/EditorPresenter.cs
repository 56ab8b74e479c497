/*
 * The editor tab of one standard component (a TabDocument the IDE's dock shows through EditorView).
 * Its Editor holds what the view shows and does; the tab's title is the component's name and
 * IsModified tells the IDE it has unsaved changes. The show methods may be called from any thread:
 * they change the tab on the UI thread. Save (called by the IDE before the project is saved, and
 * by the tab's Save button) writes the component's file.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using Avalonia.Threading;
using EditorModule.MessageSystem;
using LanguageServerGateway.Contract;
using Ninject;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Infrastructure.Adapters;

public sealed class EditorPresenter : TabDocument
{
    public EditorPresenter(
        IUpdateParameterValueService updateParameterValue,
        IUpdateParameterDefaultValueService updateParameterDefaultValue,
        IAddNewVariableService addNewVariable,
        IRemoveVariableService removeVariable,
        ISaveParametersService saveParameters,
        IBuildComponentService buildComponent,
        IRollbackParameterChangesService rollbackParameterChanges,
        IAgent<Exception> errorHandler,
        [Optional] ILanguageServerGateway? languageServerGateway)
    {
        Editor = new EditorContext(this, updateParameterValue, updateParameterDefaultValue, addNewVariable, removeVariable,
            saveParameters, buildComponent, rollbackParameterChanges, errorHandler, languageServerGateway);
    }

    public EditorContext Editor { get; }

    public Task Show(Component component, ImmutableArray<Parameter> parameters, ImmutableArray<Variable> variables) =>
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            Title = component.Name;
            Editor.Show(component, parameters, variables);
        }).GetTask();

    public Task ShowVariables(ImmutableArray<Variable> variables) =>
        Dispatcher.UIThread.InvokeAsync(() => Editor.ShowVariables(variables)).GetTask();

    public Task ShowError(string message) =>
        Dispatcher.UIThread.InvokeAsync(() => Editor.Status = message).GetTask();

    public override Task Save() => Editor.Save();
}
