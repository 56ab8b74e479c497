/*
 * What the user does in the project tree (ProjectTreeView calls these on the UI thread): the
 * context menu of an item, opening a component, the inline name box (naming a component being
 * added, renaming one), and dropping a program on a task. Each job is one of the 008 sagas or
 * services, started through its factory with a new completion header; its outcome comes back
 * as ProjectTree events (the tree reloads) or as messages to this presenter.
 */
using System.Text.RegularExpressions;
using AgentModel.Messages;
using Application;
using Application.AddNewComponentSaga;
using Application.LinkProgramToTaskSaga;
using Application.Messages;
using Application.Messages.ProjectTree;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class ProjectTreePresenter
{
    private static readonly Regex Identifier = new("^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);

    /// <summary>
    /// The entries of an item's context menu.
    /// </summary>
    public IReadOnlyList<ProjectTreeMenuEntry> MenuOf(ProjectTreeItem item)
    {
        var entries = new List<ProjectTreeMenuEntry>();
        if (item.IsPending)
            return entries;

        if (item.IsLink)
        {
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.OpenProgram, () => Open(item), "Enter"));
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.RemoveLink, () => Remove(item), "Delete"));
            return entries;
        }

        if (!item.PluginUrn.IsEmpty)
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.Open, () => Open(item), "Enter"));

        var addable = AddableComponentsOf(item);
        if (addable.Count > 0)
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.Add, null,
                addable.Select(component => new ProjectTreeMenuEntry(component.DisplayName, () => Add(item, component))).ToList()));

        if (item.Kind == ProjectTreeItem.TaskKind)
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.LinkPrograms, () => LinkPrograms(item)));
        // Tags go into a slave device (under a communication component), not into the configurator.
        if (item.Kind == ProjectTreeItem.DeviceKind && !item.IsRoot && Find(item.ParentUId)?.Kind == ProjectTreeItem.CommunicationComponentKind)
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.ImportTags, () => ImportTags(item)));
        if (item.IsNameUnsynced)
        {
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.SyncComponentName, () => SyncComponentName(item)));
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.ChangeFileName, () => ChangeFileName(item)));
        }

        entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.Rename, () => BeginRename(item), "F2"));
        if (!item.PluginUrn.IsEmpty)
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.DiscardChanges, () => RollbackChanges(item)));
        if (CanRemove(item))
            entries.Add(new ProjectTreeMenuEntry(ProjectTreeTexts.Remove, () => Remove(item), "Delete"));
        return entries;
    }

    /// <summary>
    /// Opens the component's document (a link opens its program) in the document dock.
    /// </summary>
    public void Open(ProjectTreeItem item)
    {
        var component = item.IsLink
            ? _components.Values.FirstOrDefault(candidate =>
                candidate.Kind == ProjectTreeItem.ProgramKind && string.Equals(candidate.Name, item.Name, StringComparison.OrdinalIgnoreCase))
            : item;
        if (component is null || component.IsPending || component.PluginUrn.IsEmpty)
            return;

        Detach(() => _documentDock.Send(new ActivateOrOpenTab(component.UniqueId, component.PluginUrn, _ => Task.CompletedTask, () => Task.CompletedTask)));
    }

    public void Add(ProjectTreeItem parent, ProjectTreeAddableComponent component) =>
        Start(_addNewComponentFactory.Create(new AddNewComponentContext(
            parent.UniqueId, component.TargetComponentId, new CompletionHeader(), this, component.TemplateName, component.DisplayName)));

    public void BeginRename(ProjectTreeItem item)
    {
        if (item.IsLink || item.IsPending || item.IsEditing)
            return;

        item.EditName = item.Name;
        item.ValidationError = null;
        item.IsEditing = true;
        SelectedItem = item;
    }

    public bool CanRemove(ProjectTreeItem item) =>
        !item.IsPending && (item.IsLink || (!item.IsRoot && item.Kind != ProjectTreeItem.TaskManagerKind));

    /// <summary>
    /// Removes the component (after the confirmation the job asks for) with the command of its
    /// kind: programs, functions and function blocks, tasks, configurator devices, program links;
    /// interfaces, communication components and slave devices as communication components.
    /// </summary>
    public void Remove(ProjectTreeItem item)
    {
        if (!CanRemove(item))
            return;

        if (item.IsLink)
        {
            var taskName = Find(item.UniqueId)?.Name ?? string.Empty;
            Start(_removeComponentFactory
                .Create(Context(ProjectTreeItem.LinkKind, string.Format(ProjectTreeTexts.RemoveLinkQuestionFormat, item.Name, taskName)), this)
                .ConfigureForProgramLink(item.UniqueId, item.LinkOrder, item.Name));
            return;
        }

        var service = _removeComponentFactory.Create(
            Context(item.Kind, string.Format(ProjectTreeTexts.RemoveQuestionFormat, ProjectTreeTexts.KindName(item.Kind), item.Name)), this);
        var deviceUId = DeviceOf(Find(item.ParentUId));
        Start(item.Kind switch
        {
            _ when item.IsPou => service.ConfigureForPou(deviceUId, item.UniqueId, item.PluginUrn),
            ProjectTreeItem.TaskKind => service.ConfigureForTask(deviceUId, item.UniqueId, item.PluginUrn),
            ProjectTreeItem.ConfiguratorDeviceKind => service.ConfigureForConfiguratorDevice(item.UniqueId, item.PluginUrn),
            _ => service.ConfigureForCommunicationComponent(deviceUId, item.UniqueId, item.PluginUrn)
        });

        // The "do not ask again" choice is kept per kind of component in settings.json.
        static RemoveComponentContext Context(string kind, string question) =>
            new($"ProjectTree.AskBeforeRemoving.{kind}", question, new CompletionHeader());
    }

    public void RollbackChanges(ProjectTreeItem item) =>
        Detach(() => _rollbackComponentChangesService.RollbackComponentChanges(item.UniqueId, item.PluginUrn, () =>
        {
            RequestReloadLater();
            return Task.CompletedTask;
        }));

    public void LinkPrograms(ProjectTreeItem task) =>
        Start(_linkProgramToTaskFactory.CreateWithProgramSelection(
            new LinkProgramsToTaskContext(new CompletionHeader(), this, task.UniqueId, task.ProgramLinks.Length), task.Name));

    public bool CanLink(ProjectTreeItem program, ProjectTreeItem task) =>
        program is { Kind: ProjectTreeItem.ProgramKind, IsPending: false }
        && task is { Kind: ProjectTreeItem.TaskKind, IsPending: false }
        && !task.ProgramLinks.Contains(program.Name, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A program dropped on a task is linked at the end of the task's list.
    /// </summary>
    public void LinkByDragAndDrop(ProjectTreeItem program, ProjectTreeItem task)
    {
        if (!CanLink(program, task))
            return;

        Start(_linkProgramToTaskFactory.CreateForLinkByDragAndDrop(
            new LinkProgramsToTaskContext(new CompletionHeader(), this, task.UniqueId, task.ProgramLinks.Length), program.Name));
    }

    public void ImportTags(ProjectTreeItem slaveDevice) =>
        Start(_importTagsFactory.Create(new ImportTagsContext(this, slaveDevice.UniqueId, slaveDevice.PluginUrn, new CompletionHeader())));

    /// <summary>
    /// The component takes the name of its file.
    /// </summary>
    public void SyncComponentName(ProjectTreeItem item) =>
        Start(_syncComponentNameFactory.Create(new SyncComponentNameContext(
            item.UniqueId, item.PluginUrn, item.FileBaseName, this, new CompletionHeader())));

    /// <summary>
    /// The file takes the component's name, unless another component's file has that name.
    /// </summary>
    public void ChangeFileName(ProjectTreeItem item) =>
        Start(_changeFileNameFactory.Create(new ChangeFileNameContext(
            item.UniqueId,
            item.PluginUrn,
            item.Name,
            _components.Values
                .Where(other => other.UniqueId != item.UniqueId && other.FileBaseName.Length > 0)
                .Select(other => other.FileBaseName)
                .ToFList(),
            new CompletionHeader())));

    /// <summary>
    /// Ends the name box with the typed name: a component being added goes on with it
    /// (ContinueAdding), a renamed component is renamed by ProjectTree. A wrong name keeps the box
    /// open with the reason.
    /// </summary>
    public void CommitEdit(ProjectTreeItem item)
    {
        if (!item.IsEditing)
            return;

        var name = item.EditName.Trim();
        if (!item.IsPending && string.Equals(name, item.Name, StringComparison.Ordinal))
        {
            EndEditing(item);
            return;
        }

        if (NameError(name, item.UniqueId) is { } error)
        {
            item.ValidationError = error;
            return;
        }

        EndEditing(item);
        if (item.IsPending)
        {
            item.Name = name;
            if (item.AddingSaga is { } saga)
            {
                item.AddingSaga = null;
                Detach(() => saga.Send(new ContinueAdding(item.UniqueId, name, item.AddingDeviceUId)));
                // ProjectTree announces added programs, functions and function blocks only; for
                // the other kinds the tree marks the project modified and looks again.
                _ = Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(_ => OnUi(() => IsModified = true).ContinueWith(_ => RequestReloadLater()));
            }

            return;
        }

        item.NameBeforeRename = item.Name;
        item.Name = name;
        Start(_renameComponentFactory.Create(new RenameComponentContext(item.UniqueId, item.PluginUrn, name, new CompletionHeader(), this)));
    }

    /// <summary>
    /// Closes the name box without a change; a component being added is given up (CancelAdding,
    /// after which its saga removes the item).
    /// </summary>
    public void CancelEdit(ProjectTreeItem item)
    {
        if (!item.IsEditing)
            return;

        EndEditing(item);
        if (item.AddingSaga is { } saga)
        {
            item.AddingSaga = null;
            Detach(() => saga.Send(new CancelAdding()));
        }
    }

    /// <summary>
    /// The name box lost the focus: a good name is taken, a wrong one given up.
    /// </summary>
    public void CommitOrCancelEdit(ProjectTreeItem item)
    {
        if (!item.IsEditing)
            return;

        var name = item.EditName.Trim();
        if (NameError(name, item.UniqueId) is null || (!item.IsPending && string.Equals(name, item.Name, StringComparison.Ordinal)))
            CommitEdit(item);
        else
            CancelEdit(item);
    }

    private static void EndEditing(ProjectTreeItem item)
    {
        item.IsEditing = false;
        item.ValidationError = null;
    }

    private void ShowAddingComponent(ShowAddingComponent message)
    {
        if (Find(message.ParentComponentUId) is not { IsPending: false } parent)
        {
            Detach(() => message.Sender.Send(new CancelAdding()));
            return;
        }

        var item = new ProjectTreeItem(message.NewComponentUId, KindOfTarget(message.TargetComponentId))
        {
            ParentUId = parent.UniqueId,
            TargetComponentId = message.TargetComponentId,
            IsPending = true,
            AddingSaga = message.Sender,
            AddingDeviceUId = DeviceOf(parent),
            Name = message.DisplayName,
            EditName = FreeName(string.IsNullOrWhiteSpace(message.TemplateName) ? message.DisplayName : message.TemplateName),
            IsEditing = true
        };
        _components[item.UniqueId] = item;
        parent.Children.Add(item);
        parent.IsExpanded = true;
        SelectedItem = item;
    }

    private void CancelNameEditing(Guid componentUId)
    {
        if (Find(componentUId) is not { } item)
            return;

        EndEditing(item);
        if (item.NameBeforeRename is { } name)
            item.Name = name;
        item.NameBeforeRename = null;
    }

    /// <summary>
    /// Names become IEC identifiers in one name space: letters, digits and '_', unique in the
    /// project without regard to case.
    /// </summary>
    private string? NameError(string name, Guid componentUId)
    {
        if (name.Length == 0)
            return ProjectTreeTexts.NameIsEmpty;
        if (!Identifier.IsMatch(name))
            return ProjectTreeTexts.NameIsNotIdentifier;
        if (IsNameTaken(name, componentUId))
            return string.Format(ProjectTreeTexts.NameAlreadyInUseFormat, name);
        return null;
    }

    private bool IsNameTaken(string name, Guid exceptComponentUId) =>
        _components.Values.Any(item => item.UniqueId != exceptComponentUId
                                       && !(item.IsPending && item.IsEditing)
                                       && string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));

    private string FreeName(string template)
    {
        var baseName = new string(template.Where(char.IsLetterOrDigit).ToArray());
        if (baseName.Length == 0 || char.IsDigit(baseName[0]))
            baseName = "Component" + baseName;

        for (var number = 1; ; number++)
        {
            var name = baseName + number;
            if (!IsNameTaken(name, Guid.Empty))
                return name;
        }
    }
}
