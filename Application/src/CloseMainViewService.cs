/*
 * Runs the close-application sequence: unsaved editor tabs are offered for saving with
 * confirmation, a modified project is saved, and then the language server proxy is stopped with
 * the caller's ReadyToClose callback. Handle gets the unsaved tabs from the document dock. With
 * none it goes straight to SaveProjectIfModified; otherwise the unsaved-tabs manager asks the user
 * and the sequence continues only on confirmation. SaveProjectIfModified is where the project tree
 * presenter reports whether a save is needed.
 */
using AgentModel;
using AgentModel.Contract;
using MessageBus;
using FunctionalProgramming;
using Application.Messages;
using LanguageServerProxy.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using static FunctionalProgramming.OptionExtensions;

namespace Application
{
    using DocumentDock = Application.Messages.DocumentDock;
    using MainPresenter = Application.Messages.MainPresenter;
    using ProjectTree = Application.Messages.ProjectTree;

    public class CloseMainViewService : BaseAgent
    {
        private readonly IReplyAgent _documentDock;
        private readonly IAgent _unsavedTabsManager;
        private readonly IAgent _projectTreePresenter;
        private readonly IReturnAddress _returnAddress;
        private readonly IMessageBus _messageBus;
        private readonly IAgent<ILanguageServerMessage> _languageServerProxy;

        public CloseMainViewService(
            IAgent<Exception> errorHandler,
            [InjectAgent(InjectingAgentType.CustomDocumentDock)] IReplyAgent documentDock,
            [InjectAgent(InjectingAgentType.ProjectTreePresenter)] IAgent projectTreePresenter,
            [InjectAgent(InjectingAgentType.UnsavedTabsManager)] IAgent unsavedTabsManager,
            IReturnAddress returnAddress,
            IMessageBus messageBus,
            IAgent<ILanguageServerMessage> languageServerProxy) : base(errorHandler)
        {
            _documentDock = documentDock;
            _unsavedTabsManager = unsavedTabsManager;
            _returnAddress = returnAddress;
            _messageBus = messageBus;
            _languageServerProxy = languageServerProxy;
            _projectTreePresenter = projectTreePresenter;
                
            RegisterHandler<CloseApplication>(Handle);
        }

        /// <summary>
        /// A missing dock reply throws InvalidOperationException. If the user cancels the
        /// confirmation, the cancel callback returns a completed task, so nothing further runs on
        /// this path and ReadyToClose is not invoked.
        /// </summary>
        private Task Handle(CloseApplication c)
        {
            return _documentDock
                .Ask<FList<TabData>>(new DocumentDock.GetAllUnsavedTabs())
                .AsOption()
                .Match(
                    unsavedTabs => unsavedTabs.IsEmpty
                        ? SaveProjectIfModified(c.ReadyToClose)
                        : _unsavedTabsManager.Send(
                            new SaveUnsavedTabsWithConfirmation(
                                unsavedTabs,
                                c.Sender,
                                () => SaveProjectIfModified(c.ReadyToClose),
                                () => Task.CompletedTask)),
                    () => throw new InvalidOperationException());
        }

        /// <summary>
        /// An unmodified project goes directly to StopV2. A modified one is saved first, and on any
        /// SaveProjectResult the tree is marked saved; only after that awaited step is the language
        /// server stopped. ReadyToClose is therefore handed over only once the save has been
        /// answered.
        /// </summary>
        private Task SaveProjectIfModified(Func<Task> readyToClose)
        {
            return _projectTreePresenter.Send(
                new ProjectTree.SaveProjectIfModified(isModified =>
                    !isModified
                        ? _languageServerProxy.Send(new StopV2(readyToClose))
                        : _messageBus.Send(
                            new SaveProjectCommand(
                                _returnAddress.CreateHeader<SaveProjectResult>(
                                    _returnAddress.CreateSingleMessageChannel<SaveProjectResult>(async _ =>
                                    {
                                        await _projectTreePresenter.Send(new ProjectTree.MarkAsSaved());
                                        await _languageServerProxy.Send(new StopV2(readyToClose));
                                    }))))));

        }
    }
    
    /// <summary>
    /// Message that starts the close sequence. Sender is the agent passed to the confirmation
    /// prompt, and ReadyToClose is handed to StopV2 once saving is done.
    /// </summary>
    public sealed class CloseApplication
    {
        public readonly Func<Task> ReadyToClose;

        public CloseApplication(IAgent sender, Func<Task> readyToClose)
        {
            Sender = sender;
            ReadyToClose = readyToClose;
        }
        public IAgent Sender { get; }
    }
}
