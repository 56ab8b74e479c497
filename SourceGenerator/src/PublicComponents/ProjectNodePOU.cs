/*
 * Instanced node, with a name and children, that also names its source file.
 */
namespace SourceGenerator.PublicComponents;

public class ProjectNodePOU : ProjectNodeContainerInstanced
{
    public required string FileName { get; init; }
};
