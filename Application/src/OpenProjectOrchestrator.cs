/*
 * Opens a project file as a saga of ordered steps. Read-only checks run first: the file extension,
 * the running tool's version and the list of unsaved tabs. Non-compensable side effects follow:
 * saving tabs, saving the project, stopping device polling and resetting everything. The pivoting
 * step that sends the open command comes last. Each step ends by calling ContinueSaga, RejectSaga
 * or SagaFailure, often from inside a reply callback, so the saga moves on only when that reply
 * arrives. Earlier steps store state in _galtenixIdeVersion and _unsavedTabs for later steps to read,
 * and every outcome tells the main presenter and then completes the context's header.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceCommunication.Messages.Commands;
using AgentModel;
using Application.Messages;
using Application.Messages.DocumentDock;
using Application.Messages.MainPresenter;
using Application.Messages.ProjectTree;
using ProjectTree.Messages.Commands;
using Application.Properties;
using DeviceCommunication.Messages.CommandResults;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;
using ProjectTree.Messages.CommandResults;
using MessageBus;

namespace Application;

internal sealed class OpenProjectOrchestrator : Orchestrator
{
    private readonly IMessageBus _messageBus;
    private readonly IReplyAgent _documentDock;
    private readonly IAgent _unsavedTabsManager;
    private readonly IAgent _projectTreePresenter;
    private readonly IReturnAddress _returnAddress;
    private readonly IResetAllOrchestratorFactory _resetAllOrchestratorFactory;
    private readonly OpenProjectContext _context;

    /// <summary>
    /// Set by LoadGaltenixIdeVersion and unwrapped in OpenProjectFromFile. It holds a value by then,
    /// because a version that cannot be read rejects the saga at the earlier step.
    /// </summary>
    private Option<Version> _galtenixIdeVersion;
    /// <summary>
    /// Starts empty, so SaveUnsavedTabs skips saving when CheckUnsavedTabs stored no list.
    /// </summary>
    private FList<TabData> _unsavedTabs = FList.Empty;

    public OpenProjectOrchestrator(
        IAgent<Exception> errorHandler, 
        IAgent<LogMessage> logAgent, 
        IMessageBus messageBus, 
        IReplyAgent documentDock,
        [InjectAgent(InjectingAgentType.UnsavedTabsManager)] IAgent unsavedTabsManager,
        [InjectAgent(InjectingAgentType.ProjectTreePresenter)] IAgent projectTreePresenter,
        IReturnAddress returnAddress,
        IResetAllOrchestratorFactory resetAllOrchestratorFactory,
        OpenProjectContext context) : base(errorHandler, logAgent)
    {
        _messageBus = messageBus;
        _documentDock = documentDock;
        _unsavedTabsManager = unsavedTabsManager;
        _projectTreePresenter = projectTreePresenter;
        _returnAddress = returnAddress;
        _resetAllOrchestratorFactory = resetAllOrchestratorFactory;
        _context = context;

        // The read-only checks are registered before anything that saves or resets. A wrong
        // extension or an unreadable version therefore rejects the saga while the workspace is
        // still untouched.
        AddReadOnlyStep(nameof(CheckProjectFileExtension), CheckProjectFileExtension);
        AddReadOnlyStep(nameof(LoadGaltenixIdeVersion), LoadGaltenixIdeVersion);
        AddReadOnlyStep("CheckForUnsavedTabs", CheckUnsavedTabs);
        AddNonCompensableStep(nameof(SaveUnsavedTabs), SaveUnsavedTabs);
        AddNonCompensableStep(nameof(SaveProjectFile), SaveProjectFile);
        AddNonCompensableStep(nameof(StopDevicePolling), StopDevicePolling);
        AddNonCompensableStep(nameof(ResetAll), ResetAll);
        AddPivotingStep(nameof(OpenProjectFromFile), OpenProjectFromFile);
    }
    
    private Task CheckProjectFileExtension()
    {
        // The comparison ignores case, so "Plant.GALTENIX" passes. A name with no extension yields an
        // empty string, and a null name yields null; both fail the comparison and reject the saga.
        var extension = Path.GetExtension(_context.ProjectFileName);
        
        return !string.Equals(extension, ".galtenix", StringComparison.OrdinalIgnoreCase)
            ? RejectSaga(Resources.WrongProjectFileExtension)
            : ContinueSaga();
    }
    
    private Task LoadGaltenixIdeVersion()
    {
        return (Assembly.GetEntryAssembly()?.Location)
            .AsOption()
            .Map(FileVersionInfo.GetVersionInfo)
            .Bind(versionInfo => 
                Version.TryParse(versionInfo.FileVersion, out var version) 
                    ? Some(version) 
                    : None)
            .IfNone(() => RejectSaga(Resources.FailedToGetGaltenixIdeVersion))
            .Tap(version =>
                _galtenixIdeVersion = version)
            .Tap(_ => 
                ContinueSaga());
    }

    private Task CheckUnsavedTabs()
    {
        // The saga continues whether or not a list comes back. If none does, _unsavedTabs keeps
        // its empty value.
        return _documentDock.Ask<FList<TabData>>(new GetAllUnsavedTabs())
            .AsOption()
            .Tap(list => 
                _unsavedTabs = list)
            .Then(ContinueSaga);
    }     
    
    private Task SaveUnsavedTabs()
    {
        // With unsaved tabs, the unsaved tabs manager handles the confirmation and calls back. One
        // callback continues the saga; the other rejects it with the cancellation text.
        return _unsavedTabs.IsEmpty 
            ? ContinueSaga() 
            : _unsavedTabsManager.Send(
                new SaveUnsavedTabsWithConfirmation(
                    _unsavedTabs,
                    _context.MainPresenter,
                    ContinueSaga,
                    () =>
                        RejectSaga(Resources.CreateProjectCanceled)));
    }

    private Task SaveProjectFile()
    {
        // The project tree presenter reports whether the project is modified. If it is, a
        // SaveProjectCommand is sent and the saga continues on its reply, or fails when the save
        // failed, so the modified project is not reset. Otherwise the saga continues at once.
        return _projectTreePresenter.Send(
            new SaveProjectIfModified(isModified 
                    => isModified 
                        ? _messageBus.Send(new SaveProjectCommand(_returnAddress.CreateHeader(_returnAddress.CreateSingleMessageChannel<SaveProjectResult>(r => r.IsFailure ? SagaFailure() : ContinueSaga()))))
                        : ContinueSaga()));
    }

    private Task StopDevicePolling()
    {
        // The saga continues on any StopDevicePollingResult; its contents are not inspected.
        return _messageBus.Send(
            new StopDevicePollingCommand(
                _returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<StopDevicePollingResult>(
                        _ => ContinueSaga()))));
    }
 
    private Task ResetAll()
    {
        // Runs a separate reset saga. Its trigger maps that saga's success to ContinueSaga and its
        // failure to SagaFailure, and the infinite timeout means this step waits for as long as
        // the reset takes.
        return _resetAllOrchestratorFactory
            .Create(
                new ResetAllContext(
                _context.MainPresenter,
                Trigger.Create(
                    ContinueSaga, 
                    SagaFailure,
                    AgentModel.Timeout.AsInfinite())))
            .Start();
    }

    private Task OpenProjectFromFile()
    {
        // On the pivoting step's result, success continues the saga and both other outcomes fail
        // it.
        return _messageBus.Send(
            new OpenProjectFromFileCommand(
                _returnAddress.CreateHeader(
                    _returnAddress.CreateSingleMessageChannel<OpenProjectFromFileResult>(
                        r =>
                            r.Handle(
                                ContinueSaga,
                                SagaFailure,
                                SagaFailure))),
                _context.ProjectFileName,
                _galtenixIdeVersion.Unwrap()));
    }
                     
    /// <summary>
    /// All three endings notify the main presenter first and then complete the header, so whoever
    /// waits on the header is released only after the presenter has been told.
    /// </summary>
    protected override Task OnSagaCompleted()
    {
        return _context.MainPresenter.Send(new ProjectCreationEnded())
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return _context.MainPresenter.Send(new ProjectCreationFailed())
            .Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaRejected()
    {
        return _context.MainPresenter.Send(new ProjectCreationCancelled())
            .Then(() => _context.Header.Complete());
    }
}
