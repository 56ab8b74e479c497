/*
 * The items the project tree shows: one per project component (from ProjectTree's
 * ProjectTreeResponse), one per program link of a task, and the placeholder of a component being
 * added while the user types its name. An item keeps the view state that survives a reload
 * (expanded, editing, the icon message, the name-sync mark). Also the small types of the tree:
 * the components that can be added under an item, the entries of its context menu, and
 * ReloadProjectTree, the message that tells the presenter a project has been opened or created.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using AgentModel.Contract;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using UniformResourceName;
using NodeMessage = Application.ProjectTreeNodeMessage;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

/// <summary>
/// Sent to the ProjectTreePresenter when a project has just been opened or created (MainPresenter
/// on ProjectCreationEnded): the tree loads the project from ProjectTree and counts as saved.
/// </summary>
public sealed class ReloadProjectTree
{
    public static ReloadProjectTree Instance { get; } = new();
}

/// <summary>
/// A component of the device target that a connector of an item's target component accepts.
/// </summary>
public sealed record ProjectTreeAddableComponent(string TargetComponentId, string TemplateName, string DisplayName, string Kind);

/// <summary>
/// One entry of an item's context menu: an action, or a submenu when Children is not empty.
/// </summary>
public sealed record ProjectTreeMenuEntry(string Header, Action? Action, IReadOnlyList<ProjectTreeMenuEntry> Children, string? Gesture = null)
{
    public ProjectTreeMenuEntry(string header, Action action, string? gesture = null) : this(header, action, [], gesture)
    {
    }
}

public sealed partial class ProjectTreeItem : ObservableObject
{
    public const string DeviceKind = "Device";
    public const string ProgramKind = "Program";
    public const string FunctionKind = "Function";
    public const string FunctionBlockKind = "FunctionBlock";
    public const string TaskManagerKind = "TaskManager";
    public const string TaskKind = "Task";
    public const string CommunicationInterfaceKind = "CommunicationInterface";
    public const string CommunicationComponentKind = "CommunicationComponent";
    public const string ConfiguratorDeviceKind = "ConfiguratorDevice";
    public const string LinkKind = "Link";

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _editName = string.Empty;

    [ObservableProperty]
    private bool _isEditing;

    [ObservableProperty]
    private string? _validationError;

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isNameUnsynced;

    [ObservableProperty]
    private bool _isExecuting;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasState), nameof(StateGlyph), nameof(StateBrush), nameof(StateToolTip))]
    private NodeMessage? _state;

    public ProjectTreeItem(Guid uniqueId, string kind)
    {
        UniqueId = uniqueId;
        Kind = kind;
    }

    /// <summary>
    /// The component's id; for a link, the id of its task.
    /// </summary>
    public Guid UniqueId { get; }

    public string Kind { get; }

    public Guid ParentUId { get; set; }

    public string TargetComponentId { get; set; } = string.Empty;

    public Urn PluginUrn { get; set; }

    public ImmutableArray<string> FileNames { get; set; } = ImmutableArray<string>.Empty;

    /// <summary>
    /// For a task: the linked program instance names in execution order.
    /// </summary>
    public ImmutableArray<string> ProgramLinks { get; set; } = ImmutableArray<string>.Empty;

    /// <summary>
    /// For a link: its position in the task's list.
    /// </summary>
    public int LinkOrder { get; set; }

    public ObservableCollection<ProjectTreeItem> Children { get; } = [];

    public bool IsLink => Kind == LinkKind;

    /// <summary>
    /// A component being added: shown until ProjectTree has it or the add saga removes it.
    /// </summary>
    public bool IsPending { get; set; }

    /// <summary>
    /// The add saga waiting for the name of a pending item (ContinueAdding or CancelAdding).
    /// </summary>
    internal IAgent? AddingSaga { get; set; }

    internal Guid AddingDeviceUId { get; set; }

    /// <summary>
    /// The name before a rename was started, put back on CancelNameEditing.
    /// </summary>
    internal string? NameBeforeRename { get; set; }

    public bool IsPou => Kind is ProgramKind or FunctionKind or FunctionBlockKind;

    public bool IsRoot => !IsLink && ParentUId == Guid.Empty;

    /// <summary>
    /// The base name of the component's first file (empty when it has none).
    /// </summary>
    public string FileBaseName => FileNames.IsDefaultOrEmpty ? string.Empty : Path.GetFileNameWithoutExtension(FileNames[0]);

    public string Glyph => Kind switch
    {
        DeviceKind => "D",
        ProgramKind => "P",
        FunctionKind => "F",
        FunctionBlockKind => "FB",
        TaskManagerKind => "TM",
        TaskKind => "T",
        CommunicationInterfaceKind => "I",
        CommunicationComponentKind => "C",
        ConfiguratorDeviceKind => "CD",
        LinkKind => "L",
        _ => "?"
    };

    public IBrush GlyphBrush => Kind switch
    {
        DeviceKind => Brushes.SteelBlue,
        ProgramKind or FunctionKind or FunctionBlockKind => Brushes.SeaGreen,
        TaskManagerKind or TaskKind => Brushes.DarkOrange,
        LinkKind => Brushes.Gray,
        _ => Brushes.MediumPurple
    };

    public bool HasState => State is { Type: not NodeMessage.MessageType.Default };

    public string StateGlyph => State?.Type == NodeMessage.MessageType.Error ? "x" : "!";

    public IBrush StateBrush => State?.Type == NodeMessage.MessageType.Error ? Brushes.Firebrick : Brushes.DarkGoldenrod;

    public string? StateToolTip => State is null
        ? null
        : string.Join(Environment.NewLine, new[] { State.Title, State.Message, State.Hint }.Where(text => !string.IsNullOrEmpty(text)));

    public IEnumerable<ProjectTreeItem> SelfAndDescendants() => Children.SelectMany(child => child.SelfAndDescendants()).Prepend(this);
}
