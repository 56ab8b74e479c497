/*
 * How the project tree gets its items: ProjectTree answers LoadProjectTreeQuery with the open
 * project's components in tree order (ProjectTreeResponse), and the items are brought in line
 * with it, keeping the items (and so their expanded, selected and editing state) of the
 * components that stay. Reloads asked for in a burst (the events of an open) are sent as one
 * query; an answer that comes after a reset of the tree is dropped. The device target of the
 * project is read from its package (TargetParser) to know which components each item can take.
 */
using System.Collections.ObjectModel;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using TargetParser;
using NodeMessage = Application.ProjectTreeNodeMessage;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class ProjectTreePresenter
{
    private static readonly TimeSpan ReloadDelay = TimeSpan.FromMilliseconds(150);

    private static readonly string[] Kinds =
    [
        ProjectTreeItem.DeviceKind, ProjectTreeItem.ProgramKind, ProjectTreeItem.FunctionKind, ProjectTreeItem.FunctionBlockKind,
        ProjectTreeItem.TaskManagerKind, ProjectTreeItem.TaskKind, ProjectTreeItem.CommunicationInterfaceKind,
        ProjectTreeItem.CommunicationComponentKind, ProjectTreeItem.ConfiguratorDeviceKind
    ];

    // Mailbox only.
    private bool _reloadScheduled;
    private long _querySequence;
    private string _loadedTargetUId = string.Empty;
    private DeviceTargetDescription? _loadedTarget;

    // UI thread only (_generation is read by the mailbox to tag a query).
    private volatile int _generation;
    private long _appliedSequence;
    private DeviceTargetDescription? _target;
    private Dictionary<Guid, ProjectTreeItem> _components = new();

    private async Task LoadAsSaved()
    {
        await OnUi(() => IsModified = false);
        await RequestReload();
    }

    private async Task LoadAsModified()
    {
        await OnUi(() => IsModified = true);
        await RequestReload();
    }

    /// <summary>
    /// Asks for a reload from any thread (a job's callback).
    /// </summary>
    private void RequestReloadLater() => _ = _mailbox.Send(ReloadRequest.Instance);

    private Task RequestReload()
    {
        if (_reloadScheduled)
            return Task.CompletedTask;

        _reloadScheduled = true;
        _ = Task.Delay(ReloadDelay).ContinueWith(_ => _mailbox.Send(LoadNow.Instance));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The query is tagged with the tree's generation when it is sent, so the answer to a query
    /// sent before a reset is dropped.
    /// </summary>
    private Task Handle(LoadNow _)
    {
        _reloadScheduled = false;
        var sequence = ++_querySequence;
        var generation = _generation;
        return _messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response =>
                _mailbox.Send(new TreeLoaded(generation, sequence, response))))));
    }

    private async Task Handle(TreeLoaded message)
    {
        if (message.Response.IsEmpty)
            _loadedTarget = null;
        else if (!string.Equals(message.Response.TargetUId, _loadedTargetUId, StringComparison.Ordinal) || _loadedTarget is null)
            _loadedTarget = await LoadTarget(message.Response.TargetUId);
        _loadedTargetUId = message.Response.IsEmpty ? string.Empty : message.Response.TargetUId;

        var target = _loadedTarget;
        await OnUi(() => Apply(message, target));
    }

    /// <summary>
    /// The package in the Targets folder whose id is the project's target id, or null.
    /// </summary>
    private async Task<DeviceTargetDescription?> LoadTarget(string targetUId)
    {
        var parser = new Parser();
        foreach (var package in parser.FindPackages())
        {
            try
            {
                var description = await parser.Parse(package);
                if (string.Equals(description.Metadata.Id, targetUId, StringComparison.Ordinal))
                    return description;
            }
            catch (InvalidTargetPackageException exception)
            {
                await _logAgent.Send(new AgentModel.Contract.LogMessage("{0}", exception.Message));
            }
        }

        return null;
    }

    private void Apply(TreeLoaded message, DeviceTargetDescription? target)
    {
        if (message.Generation != _generation || message.Sequence < _appliedSequence)
            return;
        _appliedSequence = message.Sequence;
        _target = target;

        var response = message.Response;
        ProjectFileName = response.IsEmpty ? string.Empty : response.ProjectFileName;

        var components = new Dictionary<Guid, ProjectTreeItem>();
        var children = new Dictionary<Guid, List<ProjectTreeItem>>();
        var order = new List<ProjectTreeItem>();
        foreach (var node in response.IsEmpty ? [] : response.Nodes)
        {
            var item = Update(node);
            components[item.UniqueId] = item;
            order.Add(item);
        }

        // Items being added stay until ProjectTree has them or their saga removes them.
        foreach (var pending in _components.Values.Where(item => item.IsPending && !components.ContainsKey(item.UniqueId)))
        {
            if (!components.ContainsKey(pending.ParentUId))
                continue;
            components[pending.UniqueId] = pending;
            order.Add(pending);
        }

        var roots = new List<ProjectTreeItem>();
        foreach (var item in order)
        {
            if (components.ContainsKey(item.ParentUId))
                ChildrenOf(children, item.ParentUId).Add(item);
            else
                roots.Add(item);
        }

        foreach (var item in order)
        {
            var desired = ChildrenOf(children, item.UniqueId);
            if (item.Kind == ProjectTreeItem.TaskKind)
                desired.InsertRange(0, LinksOf(item));
            Synchronize(item.Children, desired);
        }

        Synchronize(Items, roots);
        _components = components;

        if (SelectedItem is { } selected && !Items.SelectMany(root => root.SelfAndDescendants()).Contains(selected))
            SelectedItem = null;
    }

    private ProjectTreeItem Update(ProjectTreeNode node)
    {
        var old = _components.GetValueOrDefault(node.UniqueId);
        var item = old is not null && old.Kind == node.Kind
            ? old
            : new ProjectTreeItem(node.UniqueId, node.Kind) { IsExpanded = old?.IsExpanded ?? true };

        item.IsPending = false;
        item.AddingSaga = null;
        item.ParentUId = node.ParentUId;
        item.TargetComponentId = node.TargetComponentId;
        item.PluginUrn = node.PluginUrn;
        item.FileNames = node.FileNames;
        item.ProgramLinks = node.ProgramLinks;
        if (!item.IsEditing)
            item.Name = node.Name;

        // A program, function or function block whose file is named otherwise than the component
        // can take the file's name (sync) or give the file its name.
        var wasUnsynced = item.IsNameUnsynced;
        item.IsNameUnsynced = item.IsPou && item.FileBaseName.Length > 0 && !string.Equals(item.FileBaseName, node.Name, StringComparison.Ordinal);
        if (item.IsNameUnsynced)
            item.State = NodeMessage.AsWarning(
                string.Format(ProjectTreeTexts.NameNotSyncedFormat, Path.GetFileName(item.FileNames[0]), node.Name),
                ProjectTreeTexts.NameNotSyncedTitle);
        else if (wasUnsynced)
            item.State = null;

        return item;
    }

    /// <summary>
    /// The link items of a task, one per linked program name, keeping those that stay in place.
    /// </summary>
    private static IEnumerable<ProjectTreeItem> LinksOf(ProjectTreeItem task)
    {
        for (var index = 0; index < task.ProgramLinks.Length; index++)
        {
            var name = task.ProgramLinks[index];
            var order = index;
            yield return task.Children.FirstOrDefault(child => child.IsLink && child.LinkOrder == order && child.Name == name)
                         ?? new ProjectTreeItem(task.UniqueId, ProjectTreeItem.LinkKind) { ParentUId = task.UniqueId, Name = name, LinkOrder = order };
        }
    }

    private static List<ProjectTreeItem> ChildrenOf(Dictionary<Guid, List<ProjectTreeItem>> children, Guid parentUId)
    {
        if (!children.TryGetValue(parentUId, out var list))
            children[parentUId] = list = [];
        return list;
    }

    /// <summary>
    /// Makes the collection hold the desired items in their order with the fewest changes, so the
    /// tree view keeps the containers of the items that stay.
    /// </summary>
    private static void Synchronize(ObservableCollection<ProjectTreeItem> collection, IReadOnlyList<ProjectTreeItem> desired)
    {
        for (var index = 0; index < desired.Count; index++)
        {
            if (index < collection.Count && ReferenceEquals(collection[index], desired[index]))
                continue;

            var current = collection.IndexOf(desired[index]);
            if (current >= 0)
                collection.Move(current, index);
            else
                collection.Insert(index, desired[index]);
        }

        while (collection.Count > desired.Count)
            collection.RemoveAt(collection.Count - 1);
    }

    private ProjectTreeItem? Find(Guid componentUId) => _components.GetValueOrDefault(componentUId);

    private void RemoveItem(Guid componentUId)
    {
        if (Find(componentUId) is not { } item)
            return;

        foreach (var removed in item.SelfAndDescendants().Where(descendant => !descendant.IsLink))
            _components.Remove(removed.UniqueId);
        if (Find(item.ParentUId) is { } parent)
            parent.Children.Remove(item);
        else
            Items.Remove(item);
        if (ReferenceEquals(SelectedItem, item))
            SelectedItem = null;
    }

    /// <summary>
    /// The device a component under this item belongs to: the nearest device up the tree (the
    /// root device for its own components).
    /// </summary>
    private Guid DeviceOf(ProjectTreeItem? item)
    {
        var root = Guid.Empty;
        for (var current = item; current is not null; current = Find(current.ParentUId))
        {
            if (current.Kind == ProjectTreeItem.DeviceKind)
                return current.UniqueId;
            root = current.UniqueId;
        }

        return root;
    }

    /// <summary>
    /// The components the target lets an item take: those accepted by the connectors of its target
    /// component. ProjectTree's CanAddComponentQuery decides whether one more fits.
    /// </summary>
    public IReadOnlyList<ProjectTreeAddableComponent> AddableComponentsOf(ProjectTreeItem item)
    {
        if (_target?.FindComponent(item.TargetComponentId) is not { } component)
            return [];

        return (component.Connectors ?? [])
            .SelectMany(connector => _target.Components.Where(connector.IsAccepting))
            .DistinctBy(candidate => candidate.Id)
            .Select(candidate => new ProjectTreeAddableComponent(
                candidate.Id,
                candidate.Name,
                string.IsNullOrEmpty(candidate.DisplayName) ? candidate.Name : candidate.DisplayName,
                KindOf(candidate.Group)))
            .ToList();
    }

    /// <summary>
    /// The kind of a target component from its group, as ProjectTree reads it: a group named like
    /// a kind, otherwise a device.
    /// </summary>
    private static string KindOf(string group) =>
        Kinds.FirstOrDefault(kind => string.Equals(kind, group, StringComparison.OrdinalIgnoreCase)) ?? ProjectTreeItem.DeviceKind;

    private string KindOfTarget(string targetComponentId) =>
        _target?.FindComponent(targetComponentId) is { } component ? KindOf(component.Group) : ProjectTreeItem.DeviceKind;

    private sealed class ReloadRequest
    {
        public static ReloadRequest Instance { get; } = new();
    }

    private sealed class LoadNow
    {
        public static LoadNow Instance { get; } = new();
    }

    private sealed record TreeLoaded(int Generation, long Sequence, ProjectTreeResponse Response);
}
