/*
 * Node that names a source file and has no instance name or children.
 */
namespace SourceGenerator.PublicComponents;

public class ProjectNodeGVL : ProjectNodeContainer
{
    public required string FileName { get; init; }
}
