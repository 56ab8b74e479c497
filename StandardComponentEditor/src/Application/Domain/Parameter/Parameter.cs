/*
 * A parameter of a standard component: one channel of the target component's IO configuration
 * (its definition: id, names, IEC type, bounds and mode) with the value and default value the user
 * gives it. The value of an input or output channel (mode "I" or "Q") may name a variable instead
 * of a literal. Values are kept as typed; the last saved (or loaded) value and default value are
 * kept too, so changes can be rolled back.
 */
using AgentModel;

namespace StandardComponentEditor.Application.Domain.Parameter;

public sealed record ParameterDefinition(
    int ChannelId,
    string Name,
    string DisplayName,
    string Description,
    string TypeName,
    string? Min,
    string? Max,
    string Mode,
    string DefaultValue)
{
    public bool IsChannel =>
        Mode.StartsWith("I", StringComparison.OrdinalIgnoreCase) || Mode.StartsWith("Q", StringComparison.OrdinalIgnoreCase);
}

public sealed class Parameter : AggregateRoot<Guid>
{
    public Parameter(Guid componentUId, ParameterDefinition definition, string value, string defaultValue)
    {
        UniqueId = Guid.NewGuid();
        ComponentUId = componentUId;
        Definition = definition;
        Value = SavedValue = value;
        DefaultValue = SavedDefaultValue = defaultValue;
    }

    public override Guid UniqueId { get; }

    public Guid ComponentUId { get; }

    public ParameterDefinition Definition { get; }

    public string Value { get; private set; }

    public string DefaultValue { get; private set; }

    public string SavedValue { get; private set; }

    public string SavedDefaultValue { get; private set; }

    public void ChangeValue(string value) => Value = value;

    public void ChangeDefaultValue(string defaultValue) => DefaultValue = defaultValue;

    public void Rollback()
    {
        Value = SavedValue;
        DefaultValue = SavedDefaultValue;
    }

    public void MarkSaved()
    {
        SavedValue = Value;
        SavedDefaultValue = DefaultValue;
    }
}
