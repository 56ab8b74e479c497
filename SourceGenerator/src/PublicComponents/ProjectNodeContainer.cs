/*
 * Input node model: every node has a required Id and an optional VisuId. Instanced nodes add an
 * instance name and child nodes, so trees nest to any depth. Passive components carry a property
 * list instead of children. The derived-type attributes list the subclasses the serializer handles
 * when a value is typed as the abstract base.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SourceGenerator.PublicComponents;


[JsonDerivedType(typeof(ProjectNodePOU))]
[JsonDerivedType(typeof(ProjectNodeStandart))]
[JsonDerivedType(typeof(ProjectNodeProgram))]
[JsonDerivedType(typeof(ProjectNodeTask))]
[JsonDerivedType(typeof(ProjectNodeGVL))]
[JsonDerivedType(typeof(ProjectNodeContainerInstanced))]
[JsonDerivedType(typeof(ProjectNodePassiveComponent))]
public abstract class ProjectNodeContainer
{
    public required string Id { get; init; }

    public string VisuId { get; init; }
}


/// <summary>
/// Instanced means with sub-tree and instance name
/// </summary>
public class ProjectNodeContainerInstanced : ProjectNodeContainer
{
    public required string InstanceName { get; init; }

    public IReadOnlyCollection<ProjectNodeContainer> Nodes { get; init; }
}




public sealed class ProjectNodePassiveComponent : ProjectNodeContainer
{
    public IReadOnlyCollection<BaseProperty> Properties { get; init; }
}
