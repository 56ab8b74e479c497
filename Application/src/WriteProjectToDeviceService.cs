/*
 * Handles a WriteProjectToDevice message by saving first and then writing. Open editors with
 * unsaved changes go to the unsaved tabs manager, which calls SaveProjectIfModified afterwards; if
 * there are none, it is called directly. The project tree presenter reports whether the project is
 * modified. If it is not, the write command goes out at once. If it is, a save command is sent,
 * and the write command follows its reply alongside marking the project saved.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using System;
using System.Threading.Tasks;

namespace Application;

public class WriteProjectToDeviceService : BaseAgent<Messages.WriteProjectToDevice>
{
    private readonly MessageBus.IMessageBus _messageBus;

    private readonly IReplyAgent _documentDock;
    private readonly IAgent _unsavedTabsManager;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent _projectTreePresenter;

    public WriteProjectToDeviceService(
        IAgent<Exception> errorHandler,
        MessageBus.IMessageBus messageBus,
        [InjectAgentAttribute(InjectingAgentType.CustomDocumentDock)]
        IReplyAgent documentDock,
        [InjectAgentAttribute(InjectingAgentType.UnsavedTabsManager)]
        IAgent unsavedTabsManager,
        IReturnAddress returnAddress,
        [InjectAgentAttribute(InjectingAgentType.ProjectTreePresenter)]
        IAgent projectTreePresenter) : base(errorHandler)
    {
        _messageBus = messageBus;
        _documentDock = documentDock;
        _unsavedTabsManager = unsavedTabsManager;
        _returnAddress = returnAddress;
        _projectTreePresenter = projectTreePresenter;
        
        RegisterHandler<Messages.WriteProjectToDevice>(Handle);
    }

    private Task Handle(Messages.WriteProjectToDevice command)
    {
        // A missing reply from the document dock throws InvalidOperationException, so nothing is
        // saved or written.
        return _documentDock.Ask<FList<Messages.TabData>>(new Messages.DocumentDock.GetAllUnsavedTabs())
                .AsOption()
                .IfNone(() => { throw new InvalidOperationException(); })
                .Where(unsavedTabs => !unsavedTabs.IsEmpty)
                .Match(unsavedTabs => _unsavedTabsManager.Send(
                        new Messages.SaveUnsavedTabs(unsavedTabs, SaveProjectIfModified)),
                                SaveProjectIfModified);
    }

    private Task SaveProjectIfModified()
    {
        return _projectTreePresenter.Send(
                       new Messages.ProjectTree.SaveProjectIfModified(isModified =>
                        {
                            // An unmodified project needs no save, so the write command is sent
                            // straight away.
                            if (!isModified)
                            {
                                return _messageBus.Send(
                                       new WriteProjectToDeviceCommand());
                            }

                            // The header and its channel are built before the save command is
                            // sent, so the reply has a destination. On any SaveProjectResult,
                            // MarkAsSaved and the write command are sent together and awaited with
                            // Task.WhenAll.
                            return _returnAddress.CreateHeader<SaveProjectResult>(
                                        _returnAddress.CreateSingleMessageChannel<SaveProjectResult>(_ =>
                                            Task.WhenAll(
                                                            _projectTreePresenter.Send(
                                                                new Messages.ProjectTree.MarkAsSaved()),
                                                            _messageBus.Send(
                                                                new WriteProjectToDeviceCommand())
                                                       )
                                        )
                                   ).Some().Tap(header => _messageBus.Send(new SaveProjectCommand(header)));
                        })
                   );
    }
}
