/*
 * Handles a BuildProject request by first getting unsaved editor tabs and a modified project
 * saved, then sending the build command on the bus. Handle asks the document dock for unsaved
 * tabs. It either hands them to the unsaved-tabs manager with SaveProjectIfModified as the
 * continuation, or calls that method directly. SaveProjectIfModified lets the project tree
 * presenter decide whether the project is modified, and only then is a save issued, with the build
 * sent from the save reply.
 */
using AgentModel;
using AgentModel.Contract;
using MessageBus;
using FunctionalProgramming;
using Application.Messages;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.CommandResults;
using static FunctionalProgramming.OptionExtensions;

namespace Application
{
    using DocumentDock = Application.Messages.DocumentDock;
    using ProjectTree = Application.Messages.ProjectTree;

    public class BuildProjectService : BaseAgent<BuildProject>
    {
        private readonly IMessageBus _messageBus;
        private readonly IReplyAgent _documentDock;
        private readonly IAgent _unsavedTabsManager;
        private readonly IReturnAddress _returnAddress;
        private readonly IAgent _projectTreePresenter;
        
        public BuildProjectService(
            IAgent<Exception> errorHandler,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.CustomDocumentDock)] IReplyAgent documentDock,
            [InjectAgent(InjectingAgentType.UnsavedTabsManager)]IAgent unsavedTabsManager,
            IReturnAddress returnAddress,
            [InjectAgent(InjectingAgentType.ProjectTreePresenter)] IAgent projectTreePresenter) : base(errorHandler)
        {
            _messageBus = messageBus;
            _documentDock = documentDock;
            _unsavedTabsManager = unsavedTabsManager;
            _returnAddress = returnAddress;
            _projectTreePresenter = projectTreePresenter;
            
            RegisterHandler<BuildProject>(Handle);
        }

        /// <summary>
        /// A missing reply from the dock throws InvalidOperationException. An empty list is
        /// filtered to none by Where, so Match takes its second branch and goes straight to
        /// SaveProjectIfModified without involving the tabs manager.
        /// </summary>
        private Task Handle(BuildProject command)
        {
            return _documentDock
                .Ask<FList<TabData>>(new DocumentDock.GetAllUnsavedTabs())
                .AsOption()
                .OrElse(() => throw new InvalidOperationException())
                .Where(unsavedTabs => !unsavedTabs.IsEmpty)
                .Match(
                    unsavedTabs => _unsavedTabsManager.Send(
                        new SaveUnsavedTabs(
                            unsavedTabs,
                            SaveProjectIfModified)),
                    SaveProjectIfModified);
        }

        /// <summary>
        /// The presenter calls back with isModified. An unmodified project goes straight to
        /// BuildProjectCommand. A modified one gets a header whose single-message channel waits for
        /// the SaveProjectResult, and the Tap sends SaveProjectCommand carrying that header. The
        /// reply's content is not inspected: its arrival alone sends MarkAsSaved and the build
        /// together through Task.WhenAll, so the build does not wait for MarkAsSaved.
        /// </summary>
        private Task SaveProjectIfModified()
        {
            return _projectTreePresenter.Send(
                new ProjectTree.SaveProjectIfModified(isModified =>
                    !isModified
                        ? _messageBus.Send(new BuildProjectCommand())
                        : Prelude.Some(
                            _returnAddress.CreateHeader<SaveProjectResult>(
                                _returnAddress.CreateSingleMessageChannel<SaveProjectResult>(_ =>
                                    Task.WhenAll(
                                        _projectTreePresenter.Send(new ProjectTree.MarkAsSaved()),
                                        _messageBus.Send(new BuildProjectCommand()))))).Tap(header =>
                            _messageBus.Send(new SaveProjectCommand(header)))));
        }
    }
}
