/*
 * The open-project presenter. Show asks the user for a project file (empty when cancelled);
 * ProjectFileSelected (from File > Open, or the file given on the command line) starts the
 * open-project job with the main presenter.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using Application;
using Application.Messages;
using FunctionalProgramming;
using JalmenexGaltenix.Infrastructure.Details;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed class ShowOpenFileDialogPresenter : BaseAgent, IShowOpenFileDialogPresenter
{
    private readonly IShowOpenFileDialog _showOpenFileDialog;
    private readonly IOpenProjectOrchestratorFactory _openProjectOrchestratorFactory;
    private readonly IAgent _mainPresenter;

    public ShowOpenFileDialogPresenter(
        IAgent<Exception> errorHandler,
        IShowOpenFileDialog showOpenFileDialog,
        IOpenProjectOrchestratorFactory openProjectOrchestratorFactory,
        [Application.InjectAgent(Application.InjectingAgentType.MainPresenter)] IAgent mainPresenter) : base(errorHandler)
    {
        _showOpenFileDialog = showOpenFileDialog;
        _openProjectOrchestratorFactory = openProjectOrchestratorFactory;
        _mainPresenter = mainPresenter;

        RegisterHandler<ProjectFileSelected>(Handle);
    }

    public async Task<string> Show() => (await _showOpenFileDialog.Show()).GetOrElse(string.Empty);

    private Task Handle(ProjectFileSelected c) =>
        _openProjectOrchestratorFactory
            .Create(new OpenProjectContext(c.FileName, _mainPresenter, new CompletionHeader()))
            .Start();
}
