/*
 * One value of a variable read from the device in online mode, pushed to the plug-in that shows
 * the variable's component.
 */
namespace EditorModule.Messages.OnlineMode;

public sealed class OnlineVariable
{
    public Guid ComponentUId { get; init; }

    public string Value { get; init; }

    public string VariableName { get; init; }

    public string TypeName { get; init; }

    public Guid UniqueId { get; init; }

    public string VariableHash { get; init; }

    public bool HasChildren { get; init; }

    public Guid OwnerUId { get; init; }

    public bool IsForced { get; init; }

    public bool HasValue { get; init; }
}
