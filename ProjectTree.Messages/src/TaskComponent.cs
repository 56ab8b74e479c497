/*
 * A task of the project, known by its name.
 */
namespace ProjectTree.Messages;

public sealed class TaskComponent : ProjectComponent
{
    public string Name { get; init; } = string.Empty;
}
