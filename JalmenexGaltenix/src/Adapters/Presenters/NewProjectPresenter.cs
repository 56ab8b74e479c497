/*
 * The new-project view's presenter. ShowNewProjectView (File > New, with the target packages found)
 * opens the view without holding up the agent; the entries the user confirms come back as a
 * CreateProject message, which starts the create-project job with the main presenter.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using Application;
using Application.Messages;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Views;
using TargetParser;

namespace JalmenexGaltenix.Infrastructure.Adapters.Presenters;

public sealed class NewProjectPresenter : BaseAgent
{
    /// <summary>
    /// Kept as well as passed to the base, because failures in the detached dialog continuation
    /// happen outside any handler and are sent here directly.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly ICreateProjectOrchestratorFactory _createProjectOrchestratorFactory;
    private readonly IAgent _mainPresenter;

    public NewProjectPresenter(
        IAgent<Exception> errorHandler,
        ICreateProjectOrchestratorFactory createProjectOrchestratorFactory,
        [Application.InjectAgent(Application.InjectingAgentType.MainPresenter)] IAgent mainPresenter) : base(errorHandler)
    {
        _errorHandler = errorHandler;
        _createProjectOrchestratorFactory = createProjectOrchestratorFactory;
        _mainPresenter = mainPresenter;

        // CreateProject is also sent by this presenter to itself once the dialog returns entries.
        RegisterHandler<ShowNewProjectView>(Handle);
        RegisterHandler<CreateProject>(Handle);
    }

    private Task Handle(ShowNewProjectView c)
    {
        // The dialog task is discarded so the handler returns at once, and a null result sends
        // nothing. Unwrap lets a fault in the async continuation, such as a failed Send, reach the
        // last continuation. That continuation runs only on a fault and forwards the exception.
        _ = Dialogs.Show(() => new NewProjectWindow([.. c.DeviceNames], DescribeTarget))
            .ContinueWith(async entries =>
            {
                if (entries.Result is { } e)
                    await Send(new CreateProject(e.ProjectFileName, e.TargetUId, e.TargetFileName, e.ModificationName, e.Authors, _mainPresenter));
            })
            .Unwrap()
            .ContinueWith(t => _errorHandler.Send(t.Exception!), TaskContinuationOptions.OnlyOnFaulted);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each CreateProject gets its own orchestrator and a new completion header, and the returned
    /// task is that job's Start.
    /// </summary>
    private Task Handle(CreateProject c) =>
        _createProjectOrchestratorFactory
            .Create(new CreateProjectContext(c.ProjectFileName, c.TargetUId, c.TargetFileName, c.ModificationName, c.Authors, c.MainPresenter, new CompletionHeader()))
            .Start();

    /// <summary>
    /// Parses the named package in the parser's targets folder and returns its id and modification
    /// names. A parse failure propagates to the caller.
    /// </summary>
    private static async Task<TargetSummary> DescribeTarget(string targetFileName)
    {
        var parser = new Parser();
        var description = await parser.Parse(Path.Combine(parser.TargetsFolder, targetFileName));
        return new TargetSummary(description.Metadata.Id, [.. description.Modifications.Select(modification => modification.Name)]);
    }
}
