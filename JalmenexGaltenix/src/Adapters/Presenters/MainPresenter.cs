/*
 * The main window's presenter (its DataContext) and the agent the application jobs report to. It
 * offers the menu commands that start the jobs: File (new, open, save, exit), Project (build, write
 * to device, libraries), Device (connect, disconnect, online mode on/off), Debug (step into/over/out,
 * continue, show location, remove all breakpoints, write prepared values, unforce all) and Help
 * (about, check for updates); it passes itself to the jobs as their main presenter. As an agent it
 * takes, one at a time, the outcome of opening/creating a project, the device state for the status
 * bar, the reset of the project, online-mode changes, OnlineMode's events that tell whether there
 * are breakpoints, forced variables and prepared values, title and save-button updates, and the
 * questions jobs ask the user (ShowMessageView, answered by ShowMessageViewResult). Window state
 * changes run on the UI thread. The jobs and the shell parts it starts are taken from the kernel
 * when first used: several of them take this presenter themselves.
 */
using System.Diagnostics;
using System.Reflection;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using Application;
using Application.Messages;
using Application.Messages.Headers;
using Application.Messages.MainPresenter;
using Application.Messages.MainPresenter.OnlineDebug;
using Application.RemoveBreakpointsSaga;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeviceCommunication.Messages.Commands;
using ExtensionsBridge.Messages.Commands;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Messages;
using JalmenexGaltenix.Views;
using MessageBus;
using Ninject;
using OnlineMode.Messages;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Events;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using ShowMessageViewOfTree = Application.Messages.ProjectTree.ShowMessageView;
using TreeDisableOnlineMode = Application.Messages.ProjectTree.DisableOnlineMode;
using MainDisableOnlineMode = Application.Messages.MainPresenter.DisableOnlineMode;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed partial class MainPresenter : ObservableObject, IAgent, ISyncAgent
{
    private const string ProgramName = "Galtenix IDE";

    private readonly IAgent _self;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logger;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    private readonly IKernel _kernel;

    private ShowDeviceConnectionSettingViewResult _connectionSettings = new();
    private string _projectTitle = string.Empty;
    private bool _isModified;

    [ObservableProperty]
    private string _title = ProgramName;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveProjectCommand), nameof(BuildProjectCommand), nameof(WriteProjectToDeviceCommand), nameof(EnableOnlineModeCommand), nameof(OpenLibraryManagerCommand))]
    private bool _isProjectOpen;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveProjectCommand))]
    private bool _isSaveEnabled;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectDeviceCommand), nameof(DisconnectDeviceCommand), nameof(EnableOnlineModeCommand))]
    private ConnectionStatus _connectionStatus = ConnectionStatus.NotConnected;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(EnableOnlineModeCommand), nameof(DisableOnlineModeCommand), nameof(StepIntoCommand),
        nameof(StepOverCommand), nameof(StepOutCommand), nameof(ContinueCommand), nameof(ShowDebuggerLocationCommand),
        nameof(WritePreparedValuesCommand), nameof(UnforceAllCommand))]
    private bool _isOnlineModeEnabled;

    /// <summary>
    /// Whether Debug > Remove all breakpoints, Unforce all and Write prepared values have something
    /// to act on, as OnlineMode's events tell.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RemoveAllBreakpointsCommand))]
    private bool _hasBreakpoints;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UnforceAllCommand))]
    private bool _hasForcedVariables;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(WritePreparedValuesCommand))]
    private bool _hasPreparedValues;

    [ObservableProperty]
    private string _deviceStatus = "Device: not connected";

    [ObservableProperty]
    private string _statusText = string.Empty;

    public MainPresenter(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logger,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IKernel kernel)
    {
        _errorHandler = errorHandler;
        _logger = logger;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _kernel = kernel;
        _self = Agent.Start(Agent.NameFromType(this), Handle, errorHandler.Send);
    }

    public string Name => _self.Name;

    public Task Send(object message) => _self.Send(message);

    public void Post(object message) => ((ISyncAgent)_self).Post(message);

    public StopWaiting Stop() => _self.Stop();

    /// <summary>
    /// Asked by the main window when the user closes it: the close job saves what is to be saved
    /// and stops the language server, then runs closeWindow.
    /// </summary>
    public Task Close(Func<Task> closeWindow) =>
        _kernel.Get<IAgent>(metadata => metadata.Has(typeof(Application.InjectAgentAttribute).FullName!)
                                        && metadata.Get<Application.InjectingAgentType>(typeof(Application.InjectAgentAttribute).FullName!) == Application.InjectingAgentType.CloseMainViewService)
            .Send(new CloseApplication(this, closeWindow));

    /// <summary>
    /// Opens a project file (File > Open, or the file given on the command line).
    /// </summary>
    public Task OpenProject(string projectFileName) =>
        ShellAgent(InjectingAgentType.ShowOpenFileDialogTab).Send(new ProjectFileSelected(projectFileName));

    private Task Handle(object message)
    {
        switch (message)
        {
            case ProjectCreationEnded:
                return ProjectOpened();
            case ProjectCreationFailed:
                return Ui(() => StatusText = "The project could not be opened or created.");
            case ProjectCreationCancelled:
                return Ui(() => StatusText = "Opening or creating the project was cancelled.");
            case UpdateDeviceViewModel device:
                return Ui(() => ShowDevice(device));
            case ResetProject reset:
                return Ui(ClearProject).ContinueWith(_ => reset.OnReset()).Unwrap();
            case MainDisableOnlineMode:
                return OnlineModeDisabled();
            case EnableDebugActions:
                return Ui(() => IsOnlineModeEnabled = true);
            case UpdateTitle title:
                return Ui(() => ShowTitle(title.Title, title.IsModified));
            case UpdateSaveProjectButton button:
                return Ui(() => IsSaveEnabled = button.Enabled);
            case ShowMessageViewOfTree show:
                return Dialogs.ShowMessage(show.Message);
            case BreakpointsPolledEvent polled:
                return Ui(() => HasBreakpoints = polled.State != BreakpointsState.NoBreakpoints);
            case ForcedOnlineVariablesDiscoveredEvent or AllVariablesUnforcedEvent:
                return Ui(() => HasForcedVariables = message is ForcedOnlineVariablesDiscoveredEvent);
            case VariablePreparedValueDiscoveredEvent or AllPreparedValuesWrittenEvent:
                return Ui(() => HasPreparedValues = message is VariablePreparedValueDiscoveredEvent);
            default:
                return IsShowMessageView(message)
                    ? AnswerShowMessageView((dynamic)message)
                    : throw new UnhandledMessageException($"{Name} has no handler for {message.GetType().FullName}.", message);
        }
    }

    private static bool IsShowMessageView(object message) =>
        message.GetType() is { IsGenericType: true } type && type.GetGenericTypeDefinition() == typeof(ShowMessageView<>);

    /// <summary>
    /// Asks the user the job's question without holding up this agent, and sends the answer (true,
    /// false, or null for cancel) with the question's header back to the asking agent. The
    /// unsaved-tabs question lists the tabs.
    /// </summary>
    private Task AnswerShowMessageView<THeader>(ShowMessageView<THeader> question)
    {
        Task<bool?> answer = question.Header is ProjectPreviousSavingHeader saving
            ? Dialogs.Show(() => new SaveUnsavedTabsWindow(question.Message, saving.UnsavedTabs.Select(tab => tab.Title)))
            : Dialogs.ShowMessage(new MessageData(question.Message, MessageBoxButtons.YesNoCancel, MessageBoxImages.Info));

        _ = answer.ContinueWith(
            async result => await question.Sender.Send(new ShowMessageViewResult<THeader>(question.Header, result.IsCompletedSuccessfully ? result.Result : null, this)),
            TaskScheduler.Default).Unwrap().ContinueWith(t => _errorHandler.Send(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        return Task.CompletedTask;
    }

    /// <summary>
    /// After a project was opened or created, the project tree loads it, the extensions are
    /// initialised for it and ProjectTree tells its file name for the title.
    /// </summary>
    private async Task ProjectOpened()
    {
        await Ui(() =>
        {
            IsProjectOpen = true;
            IsSaveEnabled = true;
            StatusText = "Project opened.";
        });
        await ShellAgent(InjectingAgentType.ProjectTree).Send(ReloadProjectTree.Instance);
        await _messageBus.Send(new InitExtensionsCommand());
        await _messageBus.Send(new LoadProjectTreeQuery(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ProjectTreeResponse>(response =>
                Ui(() => ShowTitle(Path.GetFileNameWithoutExtension(response.ProjectFileName), false))))));
    }

    private void ClearProject()
    {
        IsProjectOpen = false;
        IsSaveEnabled = false;
        IsOnlineModeEnabled = HasBreakpoints = HasForcedVariables = HasPreparedValues = false;
        ShowTitle(string.Empty, false);
    }

    private void ShowTitle(string projectTitle, bool isModified)
    {
        _projectTitle = projectTitle;
        _isModified = isModified;
        Title = string.IsNullOrEmpty(_projectTitle) ? ProgramName : $"{_projectTitle}{(_isModified ? "*" : string.Empty)} - {ProgramName}";
    }

    private void ShowDevice(UpdateDeviceViewModel device)
    {
        ConnectionStatus = device.ConnectionStatus;
        var address = string.IsNullOrEmpty(device.DeviceIpAddress) ? string.Empty : $" {device.DeviceIpAddress}";
        DeviceStatus = device.ConnectionStatus switch
        {
            ConnectionStatus.ConnectionStarted => $"Device: connecting{address}",
            ConnectionStatus.ConnectionFailed => $"Device: connection failed{address}",
            ConnectionStatus.Connected => $"Device: connected{address}{(device.IsApplicationOnDeviceRunning ? " (application running)" : " (application stopped)")}",
            _ => string.IsNullOrEmpty(device.DeviceIpAddress) ? "Device: not connected" : $"Device: not connected ({device.DeviceIpAddress})"
        };
    }

    // ----- File -----

    [RelayCommand]
    private Task NewProject() =>
        _kernel.Get<NewProjectPresenter>().Send(new ShowNewProjectView(
            [.. new TargetParser.Parser().FindPackages().Select(Path.GetFileName).OfType<string>()]));

    [RelayCommand]
    private async Task OpenProjectFile()
    {
        var fileName = await _kernel.Get<IShowOpenFileDialog>().Show();
        if (fileName.IsSome)
            await OpenProject(fileName.Unwrap());
    }

    private bool CanSaveProject() => IsProjectOpen && IsSaveEnabled;

    [RelayCommand(CanExecute = nameof(CanSaveProject))]
    private Task SaveProject() => _kernel.Get<IAgent<SaveProject>>().Send(new SaveProject());

    [RelayCommand]
    private void Exit() => Dialogs.Owner?.Close();

    // ----- Project -----

    private bool CanUseProject() => IsProjectOpen;

    [RelayCommand(CanExecute = nameof(CanUseProject))]
    private Task BuildProject() => _kernel.Get<IAgent<BuildProject>>().Send(new BuildProject());

    [RelayCommand(CanExecute = nameof(CanUseProject))]
    private Task WriteProjectToDevice() => _kernel.Get<IAgent<WriteProjectToDevice>>().Send(new WriteProjectToDevice());

    /// <summary>
    /// Opens the tab of the library-manager extension (its document "urn:libraryManager:libraries",
    /// which belongs to no component) for the open project.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUseProject))]
    private Task OpenLibraryManager() =>
        ShellAgent(InjectingAgentType.DocumentDock).Send(new Application.Messages.ActivateOrOpenTab(
            Guid.Empty, new UniformResourceName.Urn(new UniformResourceName.Nid("libraryManager"), "libraries"),
            _ => Task.CompletedTask, () => Task.CompletedTask));

    // ----- Device -----

    private bool CanConnectDevice() => ConnectionStatus is ConnectionStatus.NotConnected or ConnectionStatus.ConnectionFailed;

    /// <summary>
    /// Asks for the connection settings and starts polling the device with them; the polling
    /// events then keep the status bar up to date.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConnectDevice))]
    private async Task ConnectDevice()
    {
        var settings = await Dialogs.Show(() => new DeviceConnectionSettingsWindow(_connectionSettings));
        if (settings is null)
            return;

        _connectionSettings = settings;
        await Send(new UpdateDeviceViewModel(ConnectionStatus.ConnectionStarted, settings.IpAddress));
        await _messageBus.Send(new StartDevicePollingCommand
        {
            Login = settings.User,
            Password = settings.Password,
            IpAddress = settings.IpAddress,
            Port = settings.Port,
            TargetId = settings.TargetId,
            TargetVersion = settings.TargetVersion,
            Modification = settings.Modification
        });
    }

    private bool CanDisconnectDevice() => ConnectionStatus != ConnectionStatus.NotConnected;

    [RelayCommand(CanExecute = nameof(CanDisconnectDevice))]
    private Task DisconnectDevice() => _kernel.Get<IDisconnectDeviceService>().Disconnect(IsOnlineModeEnabled, this);

    private bool CanEnableOnlineMode() => IsProjectOpen && ConnectionStatus == ConnectionStatus.Connected && !IsOnlineModeEnabled;

    /// <summary>
    /// The project tree adds the project's id and revision and asks OnlineMode to go online.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEnableOnlineMode))]
    private Task EnableOnlineMode() =>
        _messageBus.Send(new ProjectTree.Messages.Commands.EnableOnlineModeCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<EnableOnlineModeResult>(result =>
                result.IsFailure
                    ? ShowError(result.ErrorData?.Header ?? "Online mode", result.ErrorData?.Message ?? "Online mode could not be switched on.", result.ErrorData?.IsWarning ?? false)
                    : Ui(() =>
                    {
                        IsOnlineModeEnabled = true;
                        StatusText = result.HasForcedVariables ? "Online mode on; the device has forced variables." : "Online mode on.";
                    })))));

    private bool IsOnline() => IsOnlineModeEnabled;

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task DisableOnlineMode() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.DisableOnlineModeCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<DisableOnlineModeResult>(result => result.Handle(
                OnlineModeDisabled,
                () => ShowError("Online mode", "Online mode could not be switched off.", false))))));

    /// <summary>
    /// Online mode is off (Device > Online mode off, or a disconnect): the status bar and the
    /// project tree's tasks show it.
    /// </summary>
    private async Task OnlineModeDisabled()
    {
        await Ui(() =>
        {
            IsOnlineModeEnabled = false;
            StatusText = "Online mode off.";
        });
        await ShellAgent(InjectingAgentType.ProjectTree).Send(new TreeDisableOnlineMode());
    }

    // ----- Debug -----

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task StepInto() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.StepIntoCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<StepIntoResult>(result => ReportFailure(result.IsFailure, "Step into failed.")))));

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task StepOver() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.StepOverCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<StepOverResult>(result => ReportFailure(result.IsFailure, "Step over failed.")))));

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task StepOut() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.StepOutCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<StepOutResult>(result => ReportFailure(result.IsFailure, "Step out failed.")))));

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task Continue() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.ContinueExecutingCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<ContinueExecutingResult>(result => result.IsFailure
                ? ReportFailure(true, "Continue failed.")
                : ShellAgent(InjectingAgentType.ProjectTree).Send(new Application.Messages.ProjectTree.OnlineDebug.MarkTasksAsExecuting())))));

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private Task ShowDebuggerLocation() => _kernel.Get<IShowDebuggerLocationService>().Show();

    private bool CanRemoveAllBreakpoints() => HasBreakpoints;

    [RelayCommand(CanExecute = nameof(CanRemoveAllBreakpoints))]
    private Task RemoveAllBreakpoints() => _kernel.Get<IRemoveAllBreakpointsServiceFactory>().Create().Start();

    private bool CanWritePreparedValues() => IsOnlineModeEnabled && HasPreparedValues;

    [RelayCommand(CanExecute = nameof(CanWritePreparedValues))]
    private Task WritePreparedValues() =>
        _messageBus.Send(new OnlineMode.Messages.Commands.WriteAllPreparedValuesCommand(_returnAddress.CreateHeader(
            _returnAddress.CreateSingleMessageChannel<WriteAllPreparedValuesResult>(result =>
                Ui(() => StatusText = result.WasCancelled ? "Writing the prepared values was cancelled." : "Prepared values written.")))));

    private bool CanUnforceAll() => IsOnlineModeEnabled && HasForcedVariables;

    [RelayCommand(CanExecute = nameof(CanUnforceAll))]
    private Task UnforceAll() => _messageBus.Send(new OnlineMode.Messages.Commands.UnforceAllVariablesCommand());

    // ----- Help -----

    [RelayCommand]
    private Task About() =>
        _kernel.Get<IAgent<LoadApplicationInfo>>().Send(new LoadApplicationInfo(components =>
            Dialogs.Show(() => new AboutWindow(IdeVersion, components))));

    /// <summary>
    /// Checks the installed products against the update server; when some are outdated the user
    /// is asked whether to download them now.
    /// </summary>
    [RelayCommand]
    private Task CheckForUpdates() =>
        _kernel.Get<IAgent<IUpdatesAgentMessages>>().Send(new CheckForUpdates(async products =>
        {
            if (products.IsEmpty)
            {
                await Dialogs.ShowMessage(new MessageData("Everything is up to date.", MessageBoxButtons.Ok, MessageBoxImages.Info, "Updates"));
                return;
            }

            var list = string.Join(Environment.NewLine, products.Select(product =>
                $"{product.ProductName}: {product.LocalManifest.ProductVersion} → {product.RemoteManifest.ProductVersion}"));
            var install = await Dialogs.ShowMessage(new MessageData(
                $"Updates are available:{Environment.NewLine}{list}{Environment.NewLine}Download them now? They take effect at the next start.",
                MessageBoxButtons.YesNo, MessageBoxImages.Info, "Updates"));
            if (install == true)
                await _kernel.Get<IAgent<IUpdatesAgentMessages>>().Send(new InstallUpdates(products, succeeded =>
                    Dialogs.ShowMessage(new MessageData(
                        succeeded ? "The updates were downloaded." : "The updates could not be downloaded; see Output.",
                        MessageBoxButtons.Ok, succeeded ? MessageBoxImages.Info : MessageBoxImages.Warning, "Updates"))));
        }, () => Dialogs.ShowMessage(new MessageData("The update check failed; see Output.", MessageBoxButtons.Ok, MessageBoxImages.Warning, "Updates"))));

    private static string IdeVersion =>
        Assembly.GetEntryAssembly() is { Location: { Length: > 0 } location }
            ? FileVersionInfo.GetVersionInfo(location).FileVersion ?? string.Empty
            : string.Empty;

    /// <summary>
    /// The shell agent the program tags with the given role.
    /// </summary>
    private IAgent ShellAgent(InjectingAgentType role) =>
        _kernel.Get<IAgent>(metadata => metadata.Has(typeof(InjectAgentAttribute).FullName!)
                                        && metadata.Get<InjectingAgentType>(typeof(InjectAgentAttribute).FullName!) == role);

    private Task ReportFailure(bool isFailure, string text) =>
        isFailure ? ShowError("Debugger", text, true) : Task.CompletedTask;

    private async Task ShowError(string header, string text, bool isWarning)
    {
        await _logger.Send(new LogMessage("{0}: {1}", header, text));
        await Dialogs.ShowMessage(new MessageData(text, MessageBoxButtons.Ok, isWarning ? MessageBoxImages.Warning : MessageBoxImages.Info, header));
    }

    private static Task Ui(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();
}
