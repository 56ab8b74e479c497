/*
 * What the editor tab of a component shows and does. Typing a parameter's value or default value
 * stores it and shows the validation message; the value fields complete variable names: the
 * language server's proposals for the channel (ILanguageServerGateway, when the IDE has one) and
 * the component's own variables starting with the word before the caret. Variables are added (the
 * name and type checked) and removed. Save writes the component's file and then builds; Build
 * checks the component (the IDE's project tree marks a component with errors) and shows the
 * problems; Roll back returns to the last saved state. A failure goes to the error agent and is
 * shown as the status.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using AgentModel.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LanguageServerGateway.Contract;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;
using Completion = Galtenix.Themes.Controls.CompletionBox;

namespace StandardComponentEditor.Infrastructure.Adapters;

public sealed partial class EditorContext(
    EditorPresenter presenter,
    IUpdateParameterValueService updateParameterValue,
    IUpdateParameterDefaultValueService updateParameterDefaultValue,
    IAddNewVariableService addNewVariable,
    IRemoveVariableService removeVariable,
    ISaveParametersService saveParameters,
    IBuildComponentService buildComponent,
    IRollbackParameterChangesService rollbackParameterChanges,
    IAgent<Exception> errorHandler,
    ILanguageServerGateway? languageServerGateway) : ObservableObject
{
    private static readonly TimeSpan CompletionTimeout = TimeSpan.FromSeconds(5);

    private Component? _component;
    private ImmutableArray<Variable> _variables = [];

    [ObservableProperty] private string _status = "Loading…";

    [ObservableProperty] private string _newVariableName = string.Empty;

    [ObservableProperty] private string _newVariableType = "INT";

    [ObservableProperty] private string? _newVariableError;

    public ObservableCollection<ParameterItem> Parameters { get; } = [];

    public ObservableCollection<VariableItem> Variables { get; } = [];

    public ImmutableArray<string> VariableTypes => IecTypes.VariableTypes;

    internal void Show(Component component, ImmutableArray<Parameter> parameters, ImmutableArray<Variable> variables)
    {
        _component = component;
        Parameters.Clear();
        foreach (var parameter in parameters)
            Parameters.Add(new ParameterItem(parameter,
                new ChannelLocation(component.UniqueId.ToString("D"), component.Name, parameter.Definition.ChannelId),
                UpdateCompletionListCommand, OnValueTyped, OnDefaultValueTyped));
        ShowVariables(variables);
        Status = parameters.IsEmpty ? "The component has no parameters." : string.Empty;
    }

    internal void ShowVariables(ImmutableArray<Variable> variables)
    {
        _variables = variables;
        Variables.Clear();
        foreach (var variable in variables)
            Variables.Add(new VariableItem(variable, RemoveVariable));
    }

    [RelayCommand]
    public async Task Save()
    {
        if (_component is not { } component)
            return;
        await Run(async () =>
        {
            await saveParameters.Handle(new SaveParameters(component.UniqueId));
            presenter.IsModified = false;
            await ShowBuild(component);
        });
    }

    [RelayCommand]
    private Task Build() => _component is { } component ? Run(() => ShowBuild(component)) : Task.CompletedTask;

    [RelayCommand]
    private Task Rollback() => _component is not { } component
        ? Task.CompletedTask
        : Run(async () =>
        {
            var parameters = await rollbackParameterChanges.Handle(new RollbackParameterChanges(component.UniqueId));
            foreach (var item in Parameters)
                if (parameters.FirstOrDefault(p => p.UniqueId == item.ParameterUId) is { } parameter)
                    item.Reset(parameter.Value, parameter.DefaultValue);
            presenter.IsModified = false;
            Status = "Changes rolled back.";
        });

    [RelayCommand]
    private Task AddVariable() => _component is not { } component
        ? Task.CompletedTask
        : Run(async () =>
        {
            NewVariableError = await addNewVariable.Handle(new AddNewVariable(component.UniqueId, NewVariableName, NewVariableType));
            if (NewVariableError is not null)
                return;
            NewVariableName = string.Empty;
            presenter.IsModified = true;
        });

    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task UpdateCompletionList(object? request)
    {
        if (request is not ValueTuple<object, string, uint> (ParameterItem item, var text, var position))
            return;
        var requestNumber = ++item.CompletionRequest;
        var completions = new List<Completion.CompletionItemData>();
        if (languageServerGateway is not null)
        {
            try
            {
                var items = await languageServerGateway.GetCompletion(item.Location, text, position).WaitAsync(CompletionTimeout);
                completions.AddRange(items.Select(ToCompletionItemData));
            }
            catch (Exception)
            {
                // No language server answers (not started, stopped, timed out): the component's own
                // variables are still proposed.
            }
        }

        var wordStart = (int)Math.Min(position, (uint)text.Length);
        while (wordStart > 0 && (char.IsAsciiLetterOrDigit(text[wordStart - 1]) || text[wordStart - 1] == '_'))
            wordStart--;
        var word = text[wordStart..(int)Math.Min(position, (uint)text.Length)];
        if (wordStart == 0 || text[wordStart - 1] != '.')
            completions.AddRange(_variables
                .Where(v => v.Name.StartsWith(word, StringComparison.OrdinalIgnoreCase)
                            && completions.All(c => !string.Equals(c.Name, v.Name, StringComparison.OrdinalIgnoreCase)))
                .Select(v => new Completion.CompletionItemData("Variable", v.Name, v.TypeName)));

        if (requestNumber != item.CompletionRequest)
            return;
        item.Completions.Clear();
        foreach (var completion in completions)
            item.Completions.Add(completion);
    }

    private Task OnValueTyped(ParameterItem item) => Run(async () =>
    {
        item.ValueError = await updateParameterValue.Handle(new UpdateParameterValue(item.ParameterUId, item.Value));
        presenter.IsModified = true;
    });

    private Task OnDefaultValueTyped(ParameterItem item) => Run(async () =>
    {
        item.DefaultValueError = await updateParameterDefaultValue.Handle(new UpdateParameterDefaultValue(item.ParameterUId, item.DefaultValue));
        presenter.IsModified = true;
    });

    private Task RemoveVariable(VariableItem item) => _component is not { } component
        ? Task.CompletedTask
        : Run(async () =>
        {
            await removeVariable.Handle(new RemoveVariable(component.UniqueId, item.UniqueId));
            presenter.IsModified = true;
        });

    private async Task ShowBuild(Component component)
    {
        var problems = await buildComponent.Handle(new BuildComponent(component.UniqueId));
        Status = problems.IsEmpty
            ? $"{component.Name}: no problems found."
            : $"{component.Name}: {problems.Length} problem(s).{Environment.NewLine}{string.Join(Environment.NewLine, problems)}";
    }

    private async Task Run(Func<Task> work)
    {
        try
        {
            await work();
        }
        catch (Exception exception)
        {
            await errorHandler.Send(exception);
            Status = exception.Message;
        }
    }

    private static Completion.CompletionItemData ToCompletionItemData(CompletionItem item) =>
        new(item.ImageSource ?? string.Empty,
            item.TextEdit?.NewText ?? item.InsertText ?? item.Label,
            item.LabelDetail ?? item.Detail ?? item.LabelDescription ?? string.Empty,
            item.TextEdit is { } edit && (edit.Range ?? edit.InsertRange ?? edit.ReplaceRange) is { } range
                ? new Completion.TextEdit(ToRange(edit.Range ?? range)!, ToRange(edit.InsertRange), ToRange(edit.ReplaceRange))
                : null);

    private static Completion.Range? ToRange(LanguageServerGateway.Contract.Range? range) => range is null
        ? null
        : new Completion.Range(new Completion.Position(range.Start.Line, range.Start.Character),
            new Completion.Position(range.End.Line, range.End.Character));
}
