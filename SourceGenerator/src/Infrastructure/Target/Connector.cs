/*
 * A connector of a target component: the place where child components are attached. "var" takes
 * any number of fitting project components, "fix" and "slot" take one (or else their default
 * component). A connector accepts a component named in Accepts by Id or by group, and its default
 * component.
 */
namespace SourceGenerator.Infrastructure.Target;

public sealed class Connector
{
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// "var", "fix" or "slot".
    /// </summary>
    public string Type { get; init; } = string.Empty;

    public string? DisplayName { get; init; }

    public string? ConnectedByDefaultComponentID { get; init; }

    /// <summary>
    /// Component Ids or component groups this connector takes.
    /// </summary>
    public IReadOnlyCollection<string>? Accepts { get; init; }

    internal bool IsAccepting(TargetComponent component)
    {
        return component.Id == ConnectedByDefaultComponentID
            || (Accepts?.Any(x => x == component.Id || x == component.Group) ?? false);
    }
}

/// <summary>
/// How a child component hangs on its parent: the connector type and Id (its connection group),
/// and whether the child is passive. Fields are null when no connector of the parent takes it.
/// </summary>
public sealed class LinkInfo
{
    public string? Type { get; init; }

    public bool? IsPassiveComponent { get; init; }

    public string? ConnectionsGroup { get; init; }
}
