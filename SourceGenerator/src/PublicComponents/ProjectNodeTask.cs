/*
 * Standard node with no members of its own; only its type sets it apart.
 */
namespace SourceGenerator.PublicComponents;

public sealed class ProjectNodeTask : ProjectNodeStandart
{

}
