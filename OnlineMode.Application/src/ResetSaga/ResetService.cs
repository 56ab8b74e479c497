/*
 * Clears the project, session and task repositories in one saga step and reports the outcome on
 * the caller's return channel. The step sends ResetRepository to all three repositories together.
 * Each reset callback signals a shared trigger, which is created with a count of three and
 * ContinueSaga. The completion path sends a ResetResult of false and the failure path one of true.
 * Each path completes the header only after that result is sent.
 */
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages;
using OnlineMode.Messages.CommandResults;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using OnlineMode.Application.Domain.Task;

namespace OnlineMode.Application.ResetSaga;

/// <summary>
/// Header is completed at the end of either outcome, and ReturnChannel receives the ResetResult
/// before that happens.
/// </summary>
public readonly struct ResetContext
{
    public ResetContext(CompletionHeader header, IMessageChannel<ResetResult> returnChannel)
    {
        Header = header;
        ReturnChannel = returnChannel;
    }

    public CompletionHeader Header { get; }
    public IMessageChannel<ResetResult> ReturnChannel { get; }
}

internal sealed class ResetService : Orchestrator
{
    private readonly IRepositoryAgent<Project> _projectRepo;
    private readonly IRepositoryAgent<Session> _sessionRepo;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly ResetContext _context;

    public ResetService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo, IRepositoryAgent<Session> sessionRepo, ResetContext context,
        IRepositoryAgent<TaskAggregate> taskRepository) 
        : base(errorHandler, logAgent)
    {
        _projectRepo = projectRepo;
        _sessionRepo = sessionRepo;
        _context = context;
        _taskRepository = taskRepository;
        AddPivotingStep("ResetRepositories", ResetRepositories);
    }

    private Task ResetRepositories()
    {
        // The count of 3 must equal the number of ResetRepository sends below. Adding or removing
        // a repository without changing it would leave the trigger counting the wrong number of
        // signals.
        var optTrigger = Prelude.Some(Trigger.CreateByCount(3, ContinueSaga));
        return optTrigger
            .Tap(trigger =>
            {
                // The three sends are awaited together with Task.WhenAll. Their order does not
                // matter because every callback signals the same trigger once.
                return Task.WhenAll(
                    // The cleared project repository gets a fresh empty project at once: opening a
                    // saved project (unlike creating one) sends no ProjectCreationStartedEvent, and
                    // its ComponentOpenedEvents need a project to update.
                    _projectRepo.Send(new ResetRepository(_ => _projectRepo.Send(new Messages.ProjectRepository.CreateNewProject(_ => trigger.Signal())))),
                    _sessionRepo.Send(new ResetRepository(_ => trigger.Signal())),
                    _taskRepository.Send(new ResetRepository(_ => trigger.Signal())));
            });
    }

    protected override Task OnSagaCompleted()
    {
        return _context.ReturnChannel.Send(new ResetResult(false)).Then(_context.Header.Complete);
    }

    protected override Task OnSagaFailed()
    {
        return _context.ReturnChannel.Send(new ResetResult(true)).Then(_context.Header.Complete);
    }
}

/// <summary>
/// Holds the three repositories and passes them, with each context, to a new ResetService.
/// </summary>
internal class ResetServiceFactory : IResetServiceFactory
{
    private IAgent<Exception> _errorHandler;
    private IAgent<LogMessage> _logAgent;
    private IRepositoryAgent<Project> _projectRepo;
    private IRepositoryAgent<Session> _sessionRepo;
    private IRepositoryAgent<TaskAggregate> _taskRepository;

    public ResetServiceFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepo, IRepositoryAgent<Session> sessionRepo, 
        IRepositoryAgent<TaskAggregate> taskRepository)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepo = projectRepo;
        _sessionRepo = sessionRepo;
        _taskRepository = taskRepository;
    }

    public IOrchestrator Create(ResetContext context)
    {
        return new ResetService(_errorHandler, _logAgent, _projectRepo, _sessionRepo, context, _taskRepository);
    }
}
