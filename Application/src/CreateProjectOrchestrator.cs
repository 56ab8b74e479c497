/*
 * Creates a new project as a saga that first secures the current work and then resets the
 * environment for the new project. The constructor registers these steps in order: read the IDE
 * version from the entry assembly, collect and save unsaved tabs, save a modified project, stop
 * device polling, run a nested reset-all orchestrator, announce the creation and send the create
 * command. The steps share state through fields: the version and the unsaved-tab list are filled
 * by early steps and read by later ones. One generated project id is used by both the announcement
 * and the create command. Each outcome tells the main presenter and completes the context's
 * header.
 */
using System.Diagnostics;
using System.Reflection;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using JalmenexGaltenix.Messages;
using JalmenexGaltenix.Messages.Events;
using DeviceCommunication.Messages;
using DeviceCommunication.Messages.Commands;
using DeviceCommunication.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using FunctionalProgramming;
using Application.Messages;
using Application.Properties;
using static FunctionalProgramming.OptionExtensions;

namespace Application
{
    using DocumentDock = Application.Messages.DocumentDock;
    using MainPresenter = Application.Messages.MainPresenter;
    using ProjectTree = Application.Messages.ProjectTree;

    /// <summary>
    /// Per-request input. MainPresenter receives the outcome messages and owns the save
    /// confirmation, and Header is completed when the saga ends.
    /// </summary>
    public readonly struct CreateProjectContext
    {
        public CreateProjectContext(
            string projectFileName,
            string targetUId,
            string targetFileName,
            string modificationName,
            string authors,
            IAgent mainPresenter,
            CompletionHeader header)
        {
            ProjectFileName = projectFileName;
            TargetUId = targetUId;
            TargetFileName = targetFileName;
            ModificationName = modificationName;
            Authors = authors;
            MainPresenter = mainPresenter;
            Header = header;
        }

        public string ProjectFileName { get; }
        public string TargetUId { get; }
        public string TargetFileName { get; }
        public string ModificationName { get; }
        public string Authors { get; }
        public IAgent MainPresenter { get; }
        public CompletionHeader Header { get; }
    }

    internal class CreateProjectOrchestrator : Orchestrator
    {
        private readonly IMessageBus _messageBus;
        private readonly IReplyAgent _documentDock;
        private readonly IAgent _unsavedTabsManager;
        private readonly IAgent _projectTreePresenter;
        private readonly IReturnAddress _returnAddress;
        private readonly IResetAllOrchestratorFactory _resetAllOrchestratorFactory;
        private readonly CreateProjectContext _context;
        /// <summary>
        /// Generated once per orchestrator, so the creation-started event and the create command
        /// carry the same project id.
        /// </summary>
        private readonly Guid _newProjectUId;
        /// <summary>
        /// Set by LoadGaltenixIdeVersion and unwrapped by CreateNewProject, so that step must stay
        /// ahead of the create step.
        /// </summary>
        private Option<Version> _galtenixIdeVersion;
        /// <summary>
        /// Starts empty, so when no list is stored SaveUnsavedTabs sees no tabs and continues at
        /// once.
        /// </summary>
        private FList<TabData> _unsavedTabs = FList.Empty;

        internal CreateProjectOrchestrator(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logger,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.CustomDocumentDock)] IReplyAgent documentDock,
            [InjectAgent(InjectingAgentType.UnsavedTabsManager)]IAgent unsavedTabsManager,
            [InjectAgent(InjectingAgentType.ProjectTreePresenter)]IAgent projectTreePresenter,
            IReturnAddress returnAddress,
            IResetAllOrchestratorFactory resetAllOrchestratorFactory,
            
            CreateProjectContext context
        ) : base(errorHandler, logger)
        {
            _messageBus = messageBus;
            _documentDock = documentDock;
            _unsavedTabsManager = unsavedTabsManager;
            _projectTreePresenter = projectTreePresenter;
            _returnAddress = returnAddress;
            _resetAllOrchestratorFactory = resetAllOrchestratorFactory;
            _context = context;
            _newProjectUId = Guid.NewGuid();
            
            AddReadOnlyStep(nameof(LoadGaltenixIdeVersion), LoadGaltenixIdeVersion);
            AddReadOnlyStep("CheckForUnsavedTabs", CheckUnsavedTabs);
            AddNonCompensableStep(nameof(SaveUnsavedTabs), SaveUnsavedTabs);
            AddPivotingStep(nameof(SaveProjectFile), SaveProjectFile);
            AddRepeatableStep(nameof(StopDevicePolling), StopDevicePolling);
            AddRepeatableStep(nameof(ResetAll), ResetAll);
            AddRepeatableStep(nameof(NotifyAboutProjectCreationStarted), NotifyAboutProjectCreationStarted);
            AddRepeatableStep(nameof(CreateNewProject), CreateNewProject);
        }

        private Task LoadGaltenixIdeVersion()
        {
            Option<FileVersionInfo> currentProcessAssemblyVersionInfo = 
                (Assembly.GetEntryAssembly()?.Location)
                    .AsOption()
                    .Map(FileVersionInfo.GetVersionInfo);
            
            return currentProcessAssemblyVersionInfo
                .Bind(versionInfo => 
                    Version.TryParse(versionInfo.FileVersion, out Version? version)
                        ? Prelude.Some(version)
                        : Prelude.None)
                .IfNone(() => 
                    RejectSaga(Resources.FailedToGetGaltenixIdeVersion))
                .Tap(version => _galtenixIdeVersion = version)
                .Tap(_ => ContinueSaga());
        }

        /// <summary>
        /// Unlike the close and build services, a missing dock reply does not throw here. The field
        /// is only overwritten when a reply is present and otherwise stays empty.
        /// </summary>
        private Task CheckUnsavedTabs()
        {
            return _documentDock
                .Ask<FList<TabData>>(new DocumentDock.GetAllUnsavedTabs())
                .AsOption()
                .Tap(list => _unsavedTabs = list)
                .Then(ContinueSaga);
        }

        /// <summary>
        /// When tabs are present, the user is asked through the main presenter. Confirming
        /// continues the saga; cancelling rejects it with CreateProjectCanceled, which makes
        /// OnSagaRejected report ProjectCreationCancelled.
        /// </summary>
        private Task SaveUnsavedTabs()
        {
            if (_unsavedTabs.IsEmpty)
                return ContinueSaga();
            
            return _unsavedTabsManager.Send(
                new SaveUnsavedTabsWithConfirmation(
                    _unsavedTabs,
                    _context.MainPresenter,
                    ContinueSaga,
                    () => RejectSaga(Resources.CreateProjectCanceled)));
        }

        /// <summary>
        /// A modified project is saved, and the saga continues on its SaveProjectResult, or fails
        /// when the save failed. An unmodified project continues at once.
        /// </summary>
        private Task SaveProjectFile()
        {
            return _projectTreePresenter.Send(
                new ProjectTree.SaveProjectIfModified(isModified =>
                    isModified
                        ? _messageBus.Send(
                            new SaveProjectCommand(
                                _returnAddress.CreateHeader<SaveProjectResult>(
                                    _returnAddress.CreateSingleMessageChannel<SaveProjectResult>(r => r.IsFailure ? SagaFailure() : ContinueSaga()))))
                        : ContinueSaga()));
        }
        
        /// <summary>
        /// Continues as soon as the polling-stop reply arrives, whatever it contains.
        /// </summary>
        private Task StopDevicePolling()
        {
            return _messageBus.Send(
                new StopDevicePollingCommand(
                    _returnAddress.CreateHeader<StopDevicePollingResult>(
                        _returnAddress.CreateSingleMessageChannel<StopDevicePollingResult>(
                            _ => ContinueSaga()))));
        }

        /// <summary>
        /// Runs a nested reset orchestrator whose trigger maps its success to ContinueSaga and its
        /// failure to SagaFailure. The infinite timeout means this saga waits as long as the reset
        /// takes.
        /// </summary>
        private Task ResetAll()
        {
            IOrchestrator orchestrator = 
                _resetAllOrchestratorFactory.Create(
                    new ResetAllContext(
                        _context.MainPresenter, 
                        Trigger.Create(ContinueSaga, SagaFailure, AgentModel.Timeout.AsInfinite())));

            return orchestrator.Start();
        }

        /// <summary>
        /// Publishes the event with a single device target built from the context's target file
        /// name and id. It then continues once the send completes, without waiting for any reply.
        /// </summary>
        private Task NotifyAboutProjectCreationStarted()
        {
            return _messageBus.Send(
                    new ProjectCreationStartedEvent(
                        [new DeviceTarget(_context.TargetFileName, _context.TargetUId)],
                        _context.ProjectFileName,
                        _newProjectUId))
                .Then(ContinueSaga);
        }
        
        /// <summary>
        /// A failed CreateNewProjectResult fails the saga and any other result continues it. The
        /// version passed here is the one loaded by the first step.
        /// </summary>
        private Task CreateNewProject()
        {
            return _messageBus.Send(
                new CreateNewProjectCommand(
                    _returnAddress.CreateHeader<CreateNewProjectResult>(
                        _returnAddress.CreateSingleMessageChannel<CreateNewProjectResult>(r =>
                            r.IsFailure
                                ? SagaFailure()
                                : ContinueSaga())),
                    _context.TargetFileName,
                    _context.TargetUId,
                    _context.ProjectFileName,
                    _context.ModificationName,
                    _context.Authors,
                    _newProjectUId,
                    _galtenixIdeVersion.Unwrap()));
        }
        
        /// <summary>
        /// Each outcome hook sends its own presenter message first and completes the header only
        /// after that send, so the caller's completion follows the presenter update.
        /// </summary>
        protected override Task OnSagaCompleted()
        {
            return _context
                .MainPresenter
                .Send(new MainPresenter.ProjectCreationEnded())
                .Then(() => _context.Header.Complete());
        }

        protected override Task OnSagaFailed()
        {
            return _context
                .MainPresenter
                .Send(new MainPresenter.ProjectCreationFailed())
                .Then(() => _context.Header.Complete());
        }
        
        protected override Task OnSagaRejected()
        {
            return _context
                .MainPresenter
                .Send(new MainPresenter.ProjectCreationCancelled())
                .Then(() => _context.Header.Complete());
        }
    }
}
