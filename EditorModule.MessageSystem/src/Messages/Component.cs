/*
 * A component as an editor event names it: its id and its current name.
 */
namespace EditorModule.Messages;

public sealed class Component
{
    public Guid ComponentUId { get; init; }

    public string Name { get; init; }
}
