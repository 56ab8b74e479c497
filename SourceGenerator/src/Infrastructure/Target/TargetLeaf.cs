/*
 * A node of the target tree: one target component. TargetLeafAndTemlates pairs it with the
 * contents of the component's files.
 */
namespace SourceGenerator.Infrastructure.Target;

public sealed class TargetLeaf
{
    public required TargetComponent Component { get; init; }
}
