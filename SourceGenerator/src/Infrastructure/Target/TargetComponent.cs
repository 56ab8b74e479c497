/*
 * One component of a device target as hljtarget.json describes it: its identity, the editor that
 * handles it, its group ("PLC" marks the root), its connectors to child components, its IO
 * configurations with their channels, its internal types, and the interfaces and sections that
 * the generator turns into %key% values and code sections.
 */
namespace SourceGenerator.Infrastructure.Target;

public sealed class TargetComponent
{
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Short name: the %name% value, and the base of generated instance names (Name_N).
    /// </summary>
    public string Name { get; init; } = string.Empty;

    public string? DisplayName { get; init; }

    /// <summary>
    /// The component group; the first component of group "PLC" is the root of the project tree.
    /// Connectors may accept components by group.
    /// </summary>
    public string Group { get; init; } = string.Empty;

    /// <summary>
    /// The editor plug-in of the component. "programm_editor.plugin" and "task_editor.plugin"
    /// (optionally with one leading "vendor." part) make default nodes programs and tasks.
    /// </summary>
    public string Editor { get; init; } = string.Empty;

    /// <summary>
    /// Id under which project nodes refer to this component as their visual parent (their VisuId).
    /// </summary>
    public string? VisuId { get; init; }

    /// <summary>
    /// A passive component has no instance of its own: its channels continue the numbering of the
    /// parent's channels.
    /// </summary>
    public bool IsPassive { get; init; }

    public IEnumerable<Connector>? Connectors { get; init; }

    public IReadOnlyCollection<Cio_configuration>? IOConfiguration { get; init; }

    public IEnumerable<InternalType>? InternalTypes { get; init; }

    /// <summary>
    /// Extra %key% values of the component; %name% and %I% in keys and values are replaced by the
    /// component name and the instance number.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Interfaces { get; init; }

    /// <summary>
    /// Section name to "&lt;template&gt;|&lt;tag&gt;" or "&lt;tag&gt;": the text of the tag in a
    /// global template or in the component's TEMPLATE files.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Sections { get; init; }
}

