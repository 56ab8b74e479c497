/*
 * The messages of the plug-in's services and agents. ShowParametersInEditor asks to fill a new
 * editor tab with a component; ProjectComponentInfo is the component as ProjectTree knows it, and
 * names the file the plug-in keeps it in (StandardComponents/<component id>.json beside the project
 * file). The service requests follow; then the repository messages (sent writes run one at a time,
 * asked reads see every write sent before them) and the serializer's file messages with the file
 * format (ComponentFile).
 */
using System.Collections.Immutable;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;
using StandardComponentEditor.Infrastructure.Adapters;

namespace StandardComponentEditor.Application;

public sealed class ShowParametersInEditor(Guid componentUId, EditorPresenter presenter)
{
    public Guid ComponentUId { get; } = componentUId;

    public EditorPresenter Presenter { get; } = presenter;
}

public sealed record ProjectComponentInfo(Guid UniqueId, string Name, string TargetComponentId, string TargetUId, string ProjectFileName)
{
    public string FileName => Path.Combine(Path.GetDirectoryName(ProjectFileName) ?? string.Empty,
        Constants.ComponentFolder, UniqueId.ToString("D") + Constants.ComponentFileExtension);
}

public sealed record AddNewComponent(ProjectComponentInfo Component);

public sealed record InitializeComponentFromFile(ProjectComponentInfo Component);

public sealed record UpdateParameterValue(Guid ParameterUId, string Value);

public sealed record UpdateParameterDefaultValue(Guid ParameterUId, string DefaultValue);

public sealed record AddNewVariable(Guid ComponentUId, string Name, string TypeName);

public sealed record RemoveVariable(Guid ComponentUId, Guid VariableUId);

public sealed record ShowVariableNames(Guid ComponentUId);

public sealed record SaveParameters(Guid ComponentUId);

public sealed record BuildComponent(Guid ComponentUId);

public sealed record RollbackParameterChanges(Guid ComponentUId);

public sealed record ResetAll;

// Repositories.
public sealed record PutComponent(Component Component);

public sealed record GetComponent(Guid ComponentUId);

public sealed record ForgetAllComponents;

public sealed record PutParameters(Guid ComponentUId, ImmutableArray<Parameter> Parameters);

public sealed record GetParameters(Guid ComponentUId);

public sealed record GetParameter(Guid ParameterUId);

public sealed record ChangeParameter(Guid ParameterUId, Action<Parameter> Change);

public sealed record ChangeParameters(Guid ComponentUId, Action<Parameter> Change);

public sealed record ForgetAllParameters;

public sealed record PutVariables(Guid ComponentUId, ImmutableArray<Variable> Variables);

public sealed record GetVariables(Guid ComponentUId);

public sealed record PutVariable(Variable Variable);

public sealed record DeleteVariable(Guid ComponentUId, Guid VariableUId);

public sealed record MarkVariablesSaved(Guid ComponentUId);

public sealed record RestoreSavedVariables(Guid ComponentUId);

public sealed record ForgetAllVariables;

// Serializer.
public sealed record WriteComponentFile(string FileName, ComponentFile Content, Func<Task> OnWritten, Func<Exception, Task> OnFailure);

public sealed record ReadComponentFile(string FileName, Func<ComponentFile, Task> OnRead, Func<Exception, Task> OnFailure);

/// <summary>
/// A component file: JSON {ComponentUId, Name, TargetComponentId, TargetUId, Parameters:
/// [{ChannelId, Value, DefaultValue}], Variables: [{Name, TypeName}]}.
/// </summary>
public sealed class ComponentFile
{
    public Guid ComponentUId { get; init; }

    public string Name { get; init; } = string.Empty;

    public string TargetComponentId { get; init; } = string.Empty;

    public string TargetUId { get; init; } = string.Empty;

    public List<ParameterEntry> Parameters { get; init; } = [];

    public List<VariableEntry> Variables { get; init; } = [];

    public sealed class ParameterEntry
    {
        public int ChannelId { get; init; }

        public string Value { get; init; } = string.Empty;

        public string DefaultValue { get; init; } = string.Empty;
    }

    public sealed class VariableEntry
    {
        public string Name { get; init; } = string.Empty;

        public string TypeName { get; init; } = string.Empty;
    }
}
