/*
 * The rows of the editor tab. A ParameterItem is one parameter: its name, type, bounds and
 * description, the value (a channel field with completion) and default value the user types, and
 * the validation message of each; a typed change goes to the owner, a change made by the tab itself
 * (loading, rollback) does not. A VariableItem is one declared variable with its remove command.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Galtenix.Themes.Controls.CompletionBox;
using LanguageServerGateway.Contract;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;

namespace StandardComponentEditor.Infrastructure.Adapters;

public sealed partial class ParameterItem(
    Parameter parameter,
    ChannelLocation location,
    ICommand updateCompletionListCommand,
    Func<ParameterItem, Task> onValueTyped,
    Func<ParameterItem, Task> onDefaultValueTyped) : ObservableObject
{
    private bool _quiet;

    [ObservableProperty] private string _value = parameter.Value;

    [ObservableProperty] private string _defaultValue = parameter.DefaultValue;

    [ObservableProperty] private string? _valueError;

    [ObservableProperty] private string? _defaultValueError;

    public Guid ParameterUId { get; } = parameter.UniqueId;

    public string Name { get; } = parameter.Definition.DisplayName;

    public string TypeName { get; } = parameter.Definition.TypeName;

    public string Description { get; } = parameter.Definition.Description;

    public string Bounds { get; } = parameter.Definition switch
    {
        { Min: null, Max: null } => string.Empty,
        var d => $"{d.Min ?? "…"} … {d.Max ?? "…"}"
    };

    /// <summary>
    /// The channel the completion asks the language server about.
    /// </summary>
    public ChannelLocation Location { get; } = location;

    public ObservableCollection<CompletionItemData> Completions { get; } = [];

    public ICommand UpdateCompletionListCommand { get; } = updateCompletionListCommand;

    /// <summary>
    /// Counts the completion requests, so an answer that comes after a newer request is dropped.
    /// </summary>
    internal int CompletionRequest { get; set; }

    internal void Reset(string value, string defaultValue)
    {
        _quiet = true;
        Value = value;
        DefaultValue = defaultValue;
        ValueError = DefaultValueError = null;
        _quiet = false;
    }

    partial void OnValueChanged(string value)
    {
        if (!_quiet)
            _ = onValueTyped(this);
    }

    partial void OnDefaultValueChanged(string value)
    {
        if (!_quiet)
            _ = onDefaultValueTyped(this);
    }
}

public sealed class VariableItem(Variable variable, Func<VariableItem, Task> remove)
{
    public Guid UniqueId { get; } = variable.UniqueId;

    public string Name { get; } = variable.Name;

    public string TypeName { get; } = variable.TypeName;

    private IAsyncRelayCommand? _removeCommand;

    public IAsyncRelayCommand RemoveCommand => _removeCommand ??= new AsyncRelayCommand(() => remove(this));
}
