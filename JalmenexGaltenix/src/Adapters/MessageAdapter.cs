/*
 * The shell's door on the bus (endpoint "JalmenexGaltenix"). Commands: the device connection
 * settings dialog (ShowDeviceConnectionSettingViewCommand; a cancelled dialog replies with empty
 * settings), opening a component's editor tab (OpenComponentEditorTabCommand, through the document
 * dock) and the progress window of a long operation (show/close by operation id). Events it shows:
 * the device's polling and connection state (status bar and project tree), online mode and the
 * debugger (debug actions, task marks, whether there are breakpoints, forced variables and
 * prepared values), language-server failures (a message), and the project and
 * component events the project tree follows (with the configuration editor's device add request).
 * Dialogs are shown without holding up the sender.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using Application;
using Application.Messages;
using Application.Messages.MainPresenter;
using Application.Messages.MainPresenter.OnlineDebug;
using Application.Messages.ProjectTree;
using Application.Messages.ProjectTree.OnlineDebug;
using Avalonia.Threading;
using DeviceCommunication.Messages.Events;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Messages;
using JalmenexGaltenix.Messages.CommandResults;
using JalmenexGaltenix.Messages.Commands;
using JalmenexGaltenix.Views;
using MessageBus;
using OnlineMode.Messages.Events;
using PluginsBridge.Messages.Events;
using TreeEvents = ProjectTree.Messages.Events;

namespace JalmenexGaltenix.Infrastructure.Adapters;

/// <summary>
/// Every handler is registered in the constructor, so the endpoint knows all its commands and
/// events once it is built. Most event handlers only pass the event on to the project tree or the
/// main presenter, either unchanged or turned into a shell message.
/// </summary>
public sealed class MessageAdapter : MessageEndPoint
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logger;
    private readonly IAgent _documentDock;
    private readonly IAgent _projectTree;
    private readonly IAgent _mainPresenter;
    /// <summary>
    /// Shared by the show and close handlers. Show adds a window inside a UI-thread callback, while
    /// close removes it on whatever thread the bus runs the handler, which is why the dictionary is
    /// concurrent.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ProgressWindow> _progressWindows = new();

    /// <summary>
    /// The main presenter is picked with Application's InjectAgent attribute and its own role enum.
    /// The document dock and the project tree are picked with the unqualified attribute and enum.
    /// </summary>
    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logger,
        [InjectAgent(InjectingAgentType.DocumentDock)] IAgent documentDock,
        [InjectAgent(InjectingAgentType.ProjectTree)] IAgent projectTree,
        [Application.InjectAgent(Application.InjectingAgentType.MainPresenter)] IAgent mainPresenter)
    {
        _errorHandler = errorHandler;
        _logger = logger;
        _documentDock = documentDock;
        _projectTree = projectTree;
        _mainPresenter = mainPresenter;

        RegisterCommandHandler<ShowDeviceConnectionSettingViewCommand>(Handle);
        RegisterCommandHandler<OpenComponentEditorTabCommand>(Handle);
        RegisterCommandHandler<ShowOperationProgressWindowCommand>(Handle);
        RegisterCommandHandler<CloseOperationProgressWindowCommand>(Handle);

        // Only the connected event tells whether the application on the device runs. The other
        // device events leave isApplicationRunning at its default of false.
        RegisterEventHandler<DevicePollingStartedEvent>(e => ShowDevice(ConnectionStatus.ConnectionStarted, e.IpAddress));
        RegisterEventHandler<DeviceConnectedEvent>(e => ShowDevice(ConnectionStatus.Connected, e.IpAddress, e.IsApplicationRunning));
        RegisterEventHandler<DeviceDisconnectedEvent>(e => ShowDevice(ConnectionStatus.NotConnected, e.IpAddress));
        // A lost connection is logged and shown in the status bar and tree, but unlike a failed
        // polling start it raises no message box.
        RegisterEventHandler<DeviceConnectionLostEvent>(async e =>
        {
            await _logger.Send(new LogMessage("{0}: {1}", e.ErrorTitle, e.ErrorMessage));
            await ShowDevice(ConnectionStatus.ConnectionFailed, e.IpAddress);
        });
        RegisterEventHandler<StartPollingFailedEvent>(async e =>
        {
            await _logger.Send(new LogMessage("{0}: {1}", e.ErrorTitle, e.ErrorMessage));
            await ShowDevice(ConnectionStatus.ConnectionFailed, e.IpAddress);
            // Not awaited, so the handler ends while the warning box is still open. It is shown
            // after the status has already turned to ConnectionFailed.
            ShowMessage(new MessageData(e.ErrorMessage, MessageBoxButtons.Ok, MessageBoxImages.Warning, e.ErrorTitle));
        });

        // The two sends are awaited in turn, so the debug actions are enabled before the tree
        // marks the tasks as executing.
        RegisterEventHandler<OnlineModeEnabledEvent>(async _ =>
        {
            await _mainPresenter.Send(new EnableDebugActions());
            await _projectTree.Send(new MarkTasksAsExecuting());
        });
        RegisterEventHandler<DebuggerSuspendedEvent>(e => _projectTree.Send(new MarkTasksAsPaused(e.TaskComponentUId)));
        // Whether the debug menu's remove-all, unforce-all and write-prepared have something to act on.
        RegisterEventHandler<BreakpointsPolledEvent>(e => _mainPresenter.Send(e));
        // These OnlineMode events go to the main presenter unchanged. The presenter tells them
        // apart by their type to set its has-forced-variables and has-prepared-values flags.
        RegisterEventHandler<ForcedOnlineVariablesDiscoveredEvent>(e => _mainPresenter.Send(e));
        RegisterEventHandler<AllVariablesUnforcedEvent>(e => _mainPresenter.Send(e));
        RegisterEventHandler<VariablePreparedValueDiscoveredEvent>(e => _mainPresenter.Send(e));
        RegisterEventHandler<AllPreparedValuesWrittenEvent>(e => _mainPresenter.Send(e));
        RegisterEventHandler<LanguageServerFailedEvent>(async e =>
        {
            await _logger.Send(new LogMessage("{0}: {1}", e.Header, e.Message));
            ShowMessage(new MessageData(e.Message, MessageBoxButtons.Ok, MessageBoxImages.Warning, e.Header));
        });

        RegisterEventHandler<NameMismatchWithFileNameDetectedEvent>(e => _projectTree.Send(new MarkComponentNameAsUnsynced(e.ComponentUId)));
        RegisterEventHandler<NameMismatchWithFileNameFixedEvent>(e => _projectTree.Send(new MarkComponentNameAsSynced(e.ComponentUId)));
        // The error icon carries a fixed text. The fixed event puts back the default icon.
        RegisterEventHandler<ComponentErrorDetectedEvent>(e => _projectTree.Send(UpdateProjectTreeItemIcon.WithError(e.ComponentUId, "The component has errors.")));
        RegisterEventHandler<ComponentErrorFixedEvent>(e => _projectTree.Send(UpdateProjectTreeItemIcon.AsDefault(e.ComponentUId)));

        RegisterEventHandler<TreeEvents.ComponentInstanceNameChangedEvent>(e => _projectTree.Send(new UpdateComponentInstanceName(e.ComponentUId, e.NewInstanceName)));
        // These tree events go to the project tree unchanged. The tree handles them itself.
        RegisterEventHandler<TreeEvents.ProjectCreatedEvent>(e => _projectTree.Send(e));
        RegisterEventHandler<TreeEvents.ComponentOpenedEvent>(e => _projectTree.Send(e));
        RegisterEventHandler<TreeEvents.PouComponentAddedEvent>(e => _projectTree.Send(e));
        // The tab of a removed component closes, unsaved or not.
        RegisterEventHandler<TreeEvents.ComponentRemovedEvent>(e => Task.WhenAll(_projectTree.Send(e),
            _documentDock.Send(new Application.Messages.DocumentDock.CloseDocument(e.RemovedComponentUId.ToString(), true))));
        RegisterEventHandler<TreeEvents.ComponentNameChangedEvent>(e => _projectTree.Send(e));
        RegisterEventHandler<TreeEvents.ProgramLinkedToTaskEvent>(e => _projectTree.Send(e));
        RegisterEventHandler<TreeEvents.ProgramUnlinkedFromTaskEvent>(e => _projectTree.Send(e));
        // A device added from the configuration editor's adding tab becomes a component of the tree.
        RegisterEventHandler<ConfigurationEditor.Messages.Events.AddDeviceRequestCreatedEvent>(e => _projectTree.Send(e));
    }

    /// <summary>
    /// An exception thrown by any registered handler ends up with the error agent.
    /// </summary>
    public override Task UnhandledError(Exception exception) => _errorHandler.Send(exception);

    /// <summary>
    /// The dialog is prefilled only with user, password, address and port from the command, so the
    /// target id, version and modification start empty. The handler returns at once. The reply is
    /// sent when the dialog closes, and a failure of the dialog or the reply goes to Observe.
    /// </summary>
    private Task Handle(ShowDeviceConnectionSettingViewCommand c)
    {
        var settings = new ShowDeviceConnectionSettingViewResult { User = c.User, Password = c.Password, IpAddress = c.IpAddress, Port = c.Port };
        // If the dialog task faults, answer.Result throws inside the continuation. The unwrapped
        // task then faults and Observe reports it, and no reply is sent.
        Observe(Dialogs.Show(() => new DeviceConnectionSettingsWindow(settings))
            .ContinueWith(answer => c.Header.ResultChannel.Send(answer.Result ?? new ShowDeviceConnectionSettingViewResult()))
            .Unwrap());
        return Task.CompletedTask;
    }

    /// <summary>
    /// The document dock calls one of the two callbacks, so the reply is success when the tab was
    /// activated or opened and failure otherwise.
    /// </summary>
    private Task Handle(OpenComponentEditorTabCommand c) =>
        _documentDock.Send(new ActivateOrOpenTab(
            c.ComponentUId,
            c.PluginUrn,
            _ => c.Header.ResultChannel.Send(OpenComponentEditorTabResult.AsSuccessfully()),
            () => c.Header.ResultChannel.Send(OpenComponentEditorTabResult.AsFailure())));

    /// <summary>
    /// The window is both created and registered on the UI thread. For an operation id that is
    /// already shown, TryAdd returns false, and the new window is never shown while the first one
    /// stays registered. ShowAsync is not awaited, so the handler does not wait for the window to
    /// close.
    /// </summary>
    private Task Handle(ShowOperationProgressWindowCommand c) =>
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            var window = new ProgressWindow(c.Title);
            if (_progressWindows.TryAdd(c.OperationId, window))
                Observe(window.ShowAsync(Dialogs.Owner));
        }).GetTask();

    /// <summary>
    /// Removing first makes a second close for the same id, or a close for an unknown id, finish at
    /// once with nothing to do. Finish itself runs on the UI thread.
    /// </summary>
    private Task Handle(CloseOperationProgressWindowCommand c) =>
        _progressWindows.TryRemove(c.OperationId, out var window)
            ? Dispatcher.UIThread.InvokeAsync(window.Finish).GetTask()
            : Task.CompletedTask;

    private async Task ShowDevice(ConnectionStatus status, string ipAddress, bool isApplicationRunning = false)
    {
        await _mainPresenter.Send(new UpdateDeviceViewModel(status, ipAddress, isApplicationRunning));
        await _projectTree.Send(new UpdateDeviceConnectionStatus(status));
    }

    /// <summary>
    /// A message box that nobody waits for: the caller goes on at once, and only a failure of the
    /// dialog is reported.
    /// </summary>
    private void ShowMessage(MessageData data) => Observe(Dialogs.ShowMessage(data));

    /// <summary>
    /// Hands a failure of a task nobody waits for to the error agent.
    /// </summary>
    private void Observe(Task task) =>
        task.ContinueWith(t => _errorHandler.Send(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);
}
