/*
 * Handles a SaveProject message. It first gets any open editors with unsaved changes saved, then
 * saves the project only if the project tree reports it as modified. The document dock is asked
 * for unsaved tabs. A non-empty list goes to the unsaved tabs manager with SaveProjectIfModified
 * as its continuation, and an empty list calls SaveProjectIfModified directly. After a save
 * command's reply arrives, the project tree is told to mark the project as saved.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace Application;

internal class SaveProjectService : BaseAgent<SaveProject>
{
    private readonly IReplyAgent _documentDock;
    private readonly IMessageBus _messageBus;
    private readonly IAgent _projectTreePresenter;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent _unsavedTabsManager;

    public SaveProjectService(
        IAgent<Exception> errorHandler,
        [InjectAgentAttribute(InjectingAgentType.CustomDocumentDock)]
        IReplyAgent documentDock,
        [InjectAgentAttribute(InjectingAgentType.ProjectTreePresenter)]
        IAgent projectTreePresenter,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        [InjectAgentAttribute(InjectingAgentType.UnsavedTabsManager)]
        IAgent unsavedTabsManager) :
        base(errorHandler)
    {
        _documentDock = documentDock;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _projectTreePresenter = projectTreePresenter;
        _unsavedTabsManager = unsavedTabsManager;
        RegisterHandler<SaveProject>(Handle);
    }

    private Task Handle(SaveProject command)
    {
        // If the Ask yields no value, the lambda throws InvalidOperationException instead of
        // saving.
        return _documentDock.Ask<FList<Messages.TabData>>(new Messages.DocumentDock.GetAllUnsavedTabs())
            .AsOption()
            .OrElse(() => { throw new System.InvalidOperationException(); })
            .Where(unsavedTabs => !unsavedTabs.IsEmpty)
            .Match(unsavedTabs => _unsavedTabsManager.Send(
                    new Messages.SaveUnsavedTabs(unsavedTabs, SaveProjectIfModified)),
                SaveProjectIfModified);
    }

    private Task SaveProjectIfModified()
    {
        // The presenter decides through the callback. An unmodified project sends no command, and
        // MarkAsSaved is sent when the SaveProjectResult reports no failure.
        return _projectTreePresenter.Send(
            new Messages.ProjectTree.SaveProjectIfModified(isModified =>
                isModified
                    ? _messageBus.Send(new SaveProjectCommand(_returnAddress.CreateHeader<SaveProjectResult>(
                        _returnAddress.CreateSingleMessageChannel<SaveProjectResult>(r => r.IsFailure ? Task.CompletedTask :
                            _projectTreePresenter.Send(new Messages.ProjectTree.MarkAsSaved())))))
                    : Task.CompletedTask)
        );
    }
}

/// <summary>
/// Empty message type that only selects the handler registered in SaveProjectService.
/// </summary>
public sealed class SaveProject
{
}
