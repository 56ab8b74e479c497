/*
 * Saves the editor tabs that hold changes before a job goes on. SaveUnsavedTabs saves them and runs
 * OnSaved. SaveUnsavedTabsWithConfirmation first asks the user through the main presenter
 * (ShowMessageView with the tabs in a ProjectPreviousSavingHeader); the answer comes back as
 * ShowMessageViewResult: save and go on, go on without saving, or cancel (OnCancelled).
 */
using AgentModel;
using AgentModel.Contract;
using Application.Messages;
using Application.Messages.Headers;
using Application.Messages.MainPresenter;
using Application.Properties;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed class UnsavedTabsManager : BaseAgent
{
    private readonly IAgent _documentDock;

    public UnsavedTabsManager(
        IAgent<Exception> errorHandler,
        [InjectAgent(InjectingAgentType.DocumentDock)] IAgent documentDock) : base(errorHandler)
    {
        _documentDock = documentDock;

        RegisterHandler<SaveUnsavedTabs>(c => _documentDock.Send(new CustomDocumentDock.SaveTabs(c.UnsavedTabs, c.OnSaved)));
        RegisterHandler<SaveUnsavedTabsWithConfirmation>(c => c.MainPresenter.Send(
            new ShowMessageView<ProjectPreviousSavingHeader>(
                new ProjectPreviousSavingHeader(c.UnsavedTabs, c.OnSaved, c.OnCancelled),
                Resources.SaveFilesMessageBoxMessage,
                this)));
        RegisterHandler<ShowMessageViewResult<ProjectPreviousSavingHeader>>(Handle);
    }

    private Task Handle(ShowMessageViewResult<ProjectPreviousSavingHeader> answer) => answer.Result switch
    {
        true => _documentDock.Send(new CustomDocumentDock.SaveTabs(answer.Header.UnsavedTabs, answer.Header.OnSaved)),
        false => answer.Header.OnSaved(),
        null => answer.Header.OnCancelled()
    };
}
