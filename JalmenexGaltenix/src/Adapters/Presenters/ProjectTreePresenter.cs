/*
 * The presenter of the project tree (the DataContext of ProjectTreeView), and the agent the 008
 * jobs send their project-tree messages to (bound in 019 as IAgent under the InjectAgent keys
 * ProjectTree / ProjectTreePresenter). Its mailbox takes the messages one at a time; the tree's
 * items live on the UI thread.
 *
 * Messages it handles (Send(object)):
 * - from the 008 jobs (Application.Messages.ProjectTree): SaveProjectIfModified (answers with the
 *   modified flag), MarkAsSaved, ResetTree (clears the tree, then always calls OnReset),
 *   UpdateDeviceConnectionStatus, ShowAddingComponent (a new item with an inline name box; the
 *   saga gets ContinueAdding or CancelAdding), RemoveComponentFromTree, ShowMessageView,
 *   ShowConfirmationView, ShowConfiguratorDeviceSelectionView, ShowSelectProgramView,
 *   CancelNameEditing, UpdateProjectTreeItemIcon, MarkComponentNameAsSynced, and those the
 *   shell maps from bus events: MarkComponentNameAsUnsynced, UpdateComponentInstanceName (reloads
 *   the tree), DisableOnlineMode, MarkTasksAsExecuting, MarkTasksAsPaused, UpdateComponentName.
 *   CanAddComponentQuery (ProjectTree.Messages.Query) is forwarded to the bus,
 *   so ProjectTreeContext answers its return address.
 * - from the shell: the MessageAdapter (endpoint "JalmenexGaltenix") hands every
 *   ProjectTree.Messages.Events event it receives to Send(event) unchanged: ProjectCreatedEvent,
 *   ComponentOpenedEvent, PouComponentAddedEvent, ComponentRemovedEvent, ComponentNameChangedEvent,
 *   ComponentInstanceNameChangedEvent, ProgramLinkedToTaskEvent, ProgramUnlinkedFromTaskEvent (its
 *   CanHandle should be true for them; any other event of that namespace reloads the tree as a
 *   change, events of other namespaces are only logged), and the configuration editor's
 *   AddDeviceRequestCreatedEvent (ProjectTree adds the device: a change). MainPresenter sends
 *   ReloadProjectTree.Instance when an open or create has ended (ProjectCreationEnded). Each of
 *   these reloads the tree with ProjectTree's LoadProjectTreeQuery; the changes (added, removed,
 *   renamed, linked) mark the project modified, which MainPresenter shows (UpdateTitle).
 * The context menu of ProjectTreeView starts the 008 jobs through their factories
 * (ProjectTreePresenter.Jobs.cs); double-click opens a component in the CustomDocumentDock.
 */
using System.Collections.ObjectModel;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Application;
using Application.AddNewComponentSaga;
using Application.LinkProgramToTaskSaga;
using Application.Messages.ProjectTree;
using Application.Messages.ProjectTree.OnlineDebug;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using FunctionalProgramming;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Views;
using MessageBus;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Query;
using NodeMessage = Application.ProjectTreeNodeMessage;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class ProjectTreePresenter : ObservableObject, IAgent
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent _documentDock;
    private readonly IAgent _mainPresenter;
    private readonly IAddNewComponentOrchestratorFactory _addNewComponentFactory;
    private readonly IRemoveComponentOrchestratorFactory _removeComponentFactory;
    private readonly IRenameComponentOrchestratorFactory _renameComponentFactory;
    private readonly ISyncComponentNameOrchestratorFactory _syncComponentNameFactory;
    private readonly IChangeFileNameByComponentNameServiceFactory _changeFileNameFactory;
    private readonly IRollbackComponentChangesService _rollbackComponentChangesService;
    private readonly IImportTagsOrchestratorFactory _importTagsFactory;
    private readonly ILinkProgramToTaskOrchestratorFactory _linkProgramToTaskFactory;
    private readonly Mailbox _mailbox;

    /// <summary>
    /// Read by the mailbox (SaveProjectIfModified), written with IsModified on the UI thread.
    /// </summary>
    private volatile bool _isModifiedFlag;

    [ObservableProperty]
    private ProjectTreeItem? _selectedItem;

    [ObservableProperty]
    private string _projectFileName = string.Empty;

    [ObservableProperty]
    private string _connectionStatusText = ProjectTreeTexts.DeviceNotConnected;

    [ObservableProperty]
    private bool _isModified;

    public ProjectTreePresenter(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        [global::Application.InjectAgent(global::Application.InjectingAgentType.CustomDocumentDock)] IAgent documentDock,
        [global::Application.InjectAgent(global::Application.InjectingAgentType.MainPresenter)] IAgent mainPresenter,
        IAddNewComponentOrchestratorFactory addNewComponentFactory,
        IRemoveComponentOrchestratorFactory removeComponentFactory,
        IRenameComponentOrchestratorFactory renameComponentFactory,
        ISyncComponentNameOrchestratorFactory syncComponentNameFactory,
        IChangeFileNameByComponentNameServiceFactory changeFileNameFactory,
        IRollbackComponentChangesService rollbackComponentChangesService,
        IImportTagsOrchestratorFactory importTagsFactory,
        ILinkProgramToTaskOrchestratorFactory linkProgramToTaskFactory)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _documentDock = documentDock;
        _mainPresenter = mainPresenter;
        _addNewComponentFactory = addNewComponentFactory;
        _removeComponentFactory = removeComponentFactory;
        _renameComponentFactory = renameComponentFactory;
        _syncComponentNameFactory = syncComponentNameFactory;
        _changeFileNameFactory = changeFileNameFactory;
        _rollbackComponentChangesService = rollbackComponentChangesService;
        _importTagsFactory = importTagsFactory;
        _linkProgramToTaskFactory = linkProgramToTaskFactory;

        _mailbox = new Mailbox(errorHandler, logAgent);

        // The 008 jobs.
        _mailbox.On<SaveProjectIfModified>(message => message.SaveAction(_isModifiedFlag));
        _mailbox.On<MarkAsSaved>(_ => OnUi(() => IsModified = false));
        _mailbox.On<ResetTree>(Handle);
        _mailbox.On<UpdateDeviceConnectionStatus>(message => OnUi(() => ConnectionStatusText = TextOf(message.ConnectionStatus)));
        _mailbox.On<CanAddComponentQuery>(query => _messageBus.Send(query));
        _mailbox.On<ShowAddingComponent>(message => OnUi(() => ShowAddingComponent(message)));
        _mailbox.On<RemoveComponentFromTree>(message => OnUi(() => RemoveItem(message.ComponentUId)));
        _mailbox.On<ShowMessageView>(message => Detach(() => Dialogs.ShowMessage(message.Message)));
        _mailbox.On<ShowConfirmationView>(Handle);
        _mailbox.On<ShowConfiguratorDeviceSelectionView>(Handle);
        _mailbox.On<ShowSelectProgramView>(Handle);
        _mailbox.On<CancelNameEditing>(message => OnUi(() => CancelNameEditing(message.ComponentUId)));
        _mailbox.On<UpdateProjectTreeItemIcon>(message => OnUi(() => SetState(message.ComponentUId, message.Message)));
        _mailbox.On<MarkComponentNameAsSynced>(message => OnUi(() => SetNameUnsynced(message.ComponentUId, false)));
        _mailbox.On<MarkComponentNameAsUnsynced>(message => OnUi(() => SetNameUnsynced(message.ComponentUId, true)));
        _mailbox.On<UpdateComponentName>(message => OnUi(() => Rename(message.ComponentUId, message.NewName)));
        _mailbox.On<UpdateComponentInstanceName>(_ => LoadAsModified());
        _mailbox.On<DisableOnlineMode>(_ => OnUi(() => SetTasksExecuting(_ => false)));
        _mailbox.On<MarkTasksAsExecuting>(_ => OnUi(() => SetTasksExecuting(_ => true)));
        _mailbox.On<MarkTasksAsPaused>(message => OnUi(() => SetTasksExecuting(task => task.UniqueId != message.TaskComponentUId && task.IsExecuting)));

        // ProjectTree's events (through the shell's MessageAdapter) and the shell's own reload.
        _mailbox.On<ReloadProjectTree>(_ => LoadAsSaved());
        _mailbox.On<ProjectCreatedEvent>(_ => LoadAsSaved());
        _mailbox.On<ComponentOpenedEvent>(_ => RequestReload());
        _mailbox.On<PouComponentAddedEvent>(_ => LoadAsModified());
        _mailbox.On<ComponentRemovedEvent>(_ => LoadAsModified());
        _mailbox.On<ComponentNameChangedEvent>(_ => LoadAsModified());
        _mailbox.On<ComponentInstanceNameChangedEvent>(_ => LoadAsModified());
        _mailbox.On<ProgramLinkedToTaskEvent>(_ => LoadAsModified());
        _mailbox.On<ProgramUnlinkedFromTaskEvent>(_ => LoadAsModified());
        _mailbox.On<ConfigurationEditor.Messages.Events.AddDeviceRequestCreatedEvent>(_ => LoadAsModified());
        _mailbox.On<Event>(OtherEvent);

        // The loading of the tree (ProjectTreePresenter.Loading.cs).
        _mailbox.On<ReloadRequest>(_ => RequestReload());
        _mailbox.On<LoadNow>(Handle);
        _mailbox.On<TreeLoaded>(Handle);
    }

    public ObservableCollection<ProjectTreeItem> Items { get; } = [];

    public string Name => _mailbox.Name;

    public Task Send(object message) => _mailbox.Send(message);

    public StopWaiting Stop() => _mailbox.Stop();

    partial void OnIsModifiedChanged(bool value)
    {
        _isModifiedFlag = value;
        if (ProjectFileName.Length > 0)
            Detach(() => _mainPresenter.Send(new Application.Messages.MainPresenter.UpdateTitle(Path.GetFileNameWithoutExtension(ProjectFileName), value)));
    }

    private async Task Handle(ResetTree message)
    {
        try
        {
            await OnUi(ClearTree);
        }
        finally
        {
            await message.OnReset();
        }
    }

    private Task Handle(ShowConfirmationView message) =>
        Detach(async () =>
        {
            var result = await Dialogs.ShowConfirmation(message.Message, message.NotAskMoreState);
            await message.OnClosed(result);
        });

    private Task Handle(ShowConfiguratorDeviceSelectionView message) =>
        Detach(async () =>
        {
            var devices = await OnUi(() => _components.Values
                .Where(item => item.Kind == ProjectTreeItem.ConfiguratorDeviceKind && !item.IsPending)
                .Select(item => (item.UniqueId, item.Name))
                .ToList());
            var selected = await Dialogs.Show(() => new ProjectTreeConfiguratorDeviceSelectionDialog(devices));
            await message.OnClosed(selected is { } uid ? uid : Prelude.None);
        });

    /// <summary>
    /// Offers the programs not yet linked to the task; a cancelled dialog answers an empty list,
    /// which the link saga rejects.
    /// </summary>
    private Task Handle(ShowSelectProgramView message) =>
        Detach(async () =>
        {
            var programs = await OnUi(() =>
            {
                var task = _components.Values.FirstOrDefault(item =>
                    item.Kind == ProjectTreeItem.TaskKind && string.Equals(item.Name, message.TaskName, StringComparison.OrdinalIgnoreCase));
                return _components.Values
                    .Where(item => item.Kind == ProjectTreeItem.ProgramKind && !item.IsPending)
                    .Select(item => item.Name)
                    .Where(name => task is null || !task.ProgramLinks.Contains(name, StringComparer.OrdinalIgnoreCase))
                    .Order(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            });
            var selected = await Dialogs.Show(() => new ProjectTreeSelectProgramsDialog(message.TaskName, programs));
            await message.OnSuccess(selected.ToFList());
        });

    /// <summary>
    /// Another ProjectTree event (one this presenter does not know yet) may change the project:
    /// the tree reloads and counts as modified. Events of other contexts are not for the tree.
    /// </summary>
    private Task OtherEvent(Event @event) =>
        string.Equals(@event.GetType().Namespace, typeof(ProjectCreatedEvent).Namespace, StringComparison.Ordinal)
            ? LoadAsModified()
            : _logAgent.Send(new LogMessage("{0} ignores {1}", nameof(ProjectTreePresenter), @event.GetType().FullName ?? string.Empty));

    private void ClearTree()
    {
        _generation++;
        foreach (var item in _components.Values.Where(item => item.AddingSaga is not null).ToList())
            CancelEdit(item);
        _components.Clear();
        Items.Clear();
        SelectedItem = null;
        ProjectFileName = string.Empty;
        ConnectionStatusText = ProjectTreeTexts.DeviceNotConnected;
        IsModified = false;
    }

    private void SetState(Guid componentUId, NodeMessage message)
    {
        if (Find(componentUId) is { } item)
            item.State = message.Type == NodeMessage.MessageType.Default ? null : message;
    }

    private void SetNameUnsynced(Guid componentUId, bool isUnsynced)
    {
        if (Find(componentUId) is { } item)
            item.IsNameUnsynced = isUnsynced;
    }

    private void Rename(Guid componentUId, string newName)
    {
        if (Find(componentUId) is { IsEditing: false } item)
            item.Name = newName;
    }

    private void SetTasksExecuting(Func<ProjectTreeItem, bool> isExecuting)
    {
        foreach (var task in _components.Values.Where(item => item.Kind == ProjectTreeItem.TaskKind))
            task.IsExecuting = isExecuting(task);
    }

    private static string TextOf(ConnectionStatus status) => status switch
    {
        ConnectionStatus.ConnectionStarted => ProjectTreeTexts.DeviceConnectionStarted,
        ConnectionStatus.ConnectionFailed => ProjectTreeTexts.DeviceConnectionFailed,
        ConnectionStatus.Connected => ProjectTreeTexts.DeviceConnected,
        _ => ProjectTreeTexts.DeviceNotConnected
    };

    private static Task OnUi(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            action();
            return Task.CompletedTask;
        }

        return Dispatcher.UIThread.InvokeAsync(action).GetTask();
    }

    private static Task<T> OnUi<T>(Func<T> function) =>
        Dispatcher.UIThread.CheckAccess() ? Task.FromResult(function()) : Dispatcher.UIThread.InvokeAsync(function).GetTask();

    private static Task<T> OnUi<T>(Func<Task<T>> function) =>
        Dispatcher.UIThread.CheckAccess() ? function() : Dispatcher.UIThread.InvokeAsync(function);

    private static Task OnUi(Func<Task> function) =>
        Dispatcher.UIThread.CheckAccess() ? function() : Dispatcher.UIThread.InvokeAsync(function);

    /// <summary>
    /// Runs work that waits for the user without holding the mailbox; its exception goes to the
    /// error handler.
    /// </summary>
    private Task Detach(Func<Task> work)
    {
        _ = Guard(work);
        return Task.CompletedTask;
    }

    private async Task Guard(Func<Task> work)
    {
        try
        {
            await work();
        }
        catch (Exception exception)
        {
            await _errorHandler.Send(exception);
        }
    }

    private void Start(IOrchestrator orchestrator) => Detach(orchestrator.Start);

    /// <summary>
    /// The presenter's mailbox: one message at a time, handlers registered by the presenter.
    /// </summary>
    private sealed class Mailbox(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : BaseAgent(errorHandler, logAgent)
    {
        public void On<TMessage>(Func<TMessage, Task> handle) => RegisterHandler(handle);
    }
}
