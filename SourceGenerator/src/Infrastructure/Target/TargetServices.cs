/*
 * Queries on the target tree: find a component by Id, by group or by visual Id, tell whether a
 * connector of a parent takes a child component, and describe the link between the two. The tree
 * is the flat list of target components; connectors give it its shape.
 */
namespace SourceGenerator.Infrastructure.Target;

public static partial class TargetServices
{
    public static TargetLeafAndTemlates? GetById(IEnumerable<TargetLeafAndTemlates> targetTree, string id)
    {
        return targetTree?.FirstOrDefault(x => x.Leaf.Component.Id == id);
    }

    /// <summary>
    /// The components of a group in tree order, or null when the tree is null or holds none.
    /// </summary>
    public static IEnumerable<TargetLeafAndTemlates>? GetByGroup(IEnumerable<TargetLeafAndTemlates>? targetTree, string group, bool ignoreCase)
    {
        var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        var found = targetTree?.Where(x => string.Equals(x.Leaf.Component.Group, group, comparison)).ToList();
        return found is { Count: > 0 } ? found : null;
    }

    /// <summary>
    /// True when the parent component owns the connector and the connector takes the child
    /// component. Both must be in the target tree.
    /// </summary>
    public static bool CanDirectLink(string parentId, Connector connector, string childId, IEnumerable<TargetLeafAndTemlates> targetTree)
    {
        var parent = GetById(targetTree, parentId);
        var child = GetById(targetTree, childId);
        if (parent is null || child is null || connector is null)
        {
            return false;
        }

        return (parent.Leaf.Component.Connectors?.Contains(connector) ?? false) && connector.IsAccepting(child.Leaf.Component);
    }

    /// <summary>
    /// The component whose VisuId equals visuId, or null.
    /// </summary>
    public static TargetLeafAndTemlates? GetParentByVisuID(IEnumerable<TargetLeafAndTemlates> targetTree, string visuId)
    {
        if (string.IsNullOrEmpty(visuId))
        {
            return null;
        }

        return targetTree?.FirstOrDefault(x => x.Leaf.Component.VisuId == visuId);
    }

    /// <summary>
    /// The first connector of the parent that takes the child gives Type and ConnectionsGroup (its
    /// Id); IsPassiveComponent comes from the child component. Never null: unknown components or
    /// no fitting connector leave the fields null.
    /// </summary>
    public static LinkInfo TakeLink(string parentId, string childId, IEnumerable<TargetLeafAndTemlates>? targetTree)
    {
        if (targetTree is null)
        {
            return new LinkInfo();
        }

        var child = GetById(targetTree, childId)?.Leaf.Component;
        var connector = child is null
            ? null
            : GetById(targetTree, parentId)?.Leaf.Component.Connectors?.FirstOrDefault(x => x.IsAccepting(child));

        return new LinkInfo
        {
            Type = connector?.Type,
            ConnectionsGroup = connector?.Id,
            IsPassiveComponent = child?.IsPassive
        };
    }
}
