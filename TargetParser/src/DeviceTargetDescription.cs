/*
 * A device target as its package describes it in hljtarget.json: the metadata, the hardware
 * modifications and the components. The field names are those of 006's package reader
 * (TargetServices.LoadTargetFromZip); Metadata.Name, Metadata.Version and Modifications are read
 * only here and are optional.
 */
namespace TargetParser;

public sealed class DeviceTargetDescription
{
    /// <summary>
    /// Full path of the package the description was read from.
    /// </summary>
    public string PackageFileName { get; init; } = string.Empty;

    public TargetMetadata Metadata { get; init; } = new();

    public IReadOnlyList<TargetModification> Modifications { get; init; } = [];

    public IReadOnlyList<TargetComponentDescription> Components { get; init; } = [];

    /// <summary>
    /// The component with this Id, or null.
    /// </summary>
    public TargetComponentDescription? FindComponent(string id) =>
        Components.FirstOrDefault(component => string.Equals(component.Id, id, StringComparison.Ordinal));

    /// <summary>
    /// The root of a project tree: the first component of group "PLC", or null.
    /// </summary>
    public TargetComponentDescription? RootComponent =>
        Components.FirstOrDefault(component => string.Equals(component.Group, "PLC", StringComparison.OrdinalIgnoreCase));
}

public sealed class TargetMetadata
{
    public string Id { get; init; } = string.Empty;

    public string? Name { get; init; }

    public string? Version { get; init; }

    public string? MinimalFirmwareVersion { get; init; }
}

public sealed class TargetModification
{
    public string Name { get; init; } = string.Empty;
}

public sealed class TargetComponentDescription
{
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Short name; the base of the names of project components made from this component.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    public string? DisplayName { get; init; }

    /// <summary>
    /// The component group: "PLC" marks the root; connectors may accept components by group.
    /// </summary>
    public string Group { get; init; } = string.Empty;

    /// <summary>
    /// The editor plug-in of the component ("programm_editor.plugin",
    /// "configuratorV2:parameter_tree_editor.extension"...).
    /// </summary>
    public string Editor { get; init; } = string.Empty;

    public bool IsPassive { get; init; }

    /// <summary>
    /// For a task: how many programs may be linked to it; null: no limit.
    /// </summary>
    public int? MaxLinks { get; init; }

    public IReadOnlyList<TargetConnectorDescription> Connectors { get; init; } = [];
}

/// <summary>
/// A place of a component where children are attached: "var" takes any number (up to MaxCount
/// when given), "fix" and "slot" take one. It accepts the components named in Accepts by Id or
/// by group, and its default component.
/// </summary>
public sealed class TargetConnectorDescription
{
    public string Id { get; init; } = string.Empty;

    public string Type { get; init; } = string.Empty;

    public string? DisplayName { get; init; }

    public string? ConnectedByDefaultComponentID { get; init; }

    public IReadOnlyList<string> Accepts { get; init; } = [];

    /// <summary>
    /// For a "var" connector: the most children it takes; null: no limit.
    /// </summary>
    public int? MaxCount { get; init; }

    /// <summary>
    /// The number of children the connector takes; null: no limit.
    /// </summary>
    public int? Capacity =>
        string.Equals(Type, "var", StringComparison.OrdinalIgnoreCase) ? MaxCount : 1;

    public bool IsAccepting(TargetComponentDescription component) =>
        string.Equals(component.Id, ConnectedByDefaultComponentID, StringComparison.Ordinal)
        || (Accepts ?? []).Any(accepted => string.Equals(accepted, component.Id, StringComparison.Ordinal)
                                   || string.Equals(accepted, component.Group, StringComparison.Ordinal));
}
