/*
 * Applies one change to the stored project as a saga: adding, removing or renaming a program part.
 * A configure message picks the change. Its handler records the data in the service's fields and
 * registers the steps, and the steps read those fields back through Unwrap. Adding first maps the
 * component to a project command in a read-only check, while removing and renaming build their
 * command directly. Every path ends by sending one UpdateProject message to the project
 * repository, and the completion header is completed whatever the outcome.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Project.Commands;
using OnlineMode.Application.Messages.ProjectRepository;
using ProjectTree.Messages;
using static FunctionalProgramming.Prelude;
using Program = OnlineMode.Application.Domain.Project.Program;
using ProjectComponent = ProjectTree.Messages.ProjectComponent;

namespace OnlineMode.Application.UpdateProjectSaga;

internal class ConfigureForAddComponent
{
    public ConfigureForAddComponent(ProjectComponent componentToAdd)
    {
        ComponentToAdd = componentToAdd;
    }

    internal ProjectComponent ComponentToAdd { get; }
}

internal class ConfigureForRemoveComponent
{
    public ConfigureForRemoveComponent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}

public class ConfigureForChangeComponentInstanceName
{
    public ConfigureForChangeComponentInstanceName(Guid componentUId, string newInstanceName)
    {
        ComponentUId = componentUId;
        NewInstanceName = newInstanceName;
    }

    public Guid ComponentUId { get; }
    public string NewInstanceName { get; }
}

/// <summary>
/// Holds the shared agents and builds a new UpdateProjectService for each header, so the per-change
/// fields of one saga never mix with another's.
/// </summary>
internal class UpdateProjectServiceFactory : IUpdateProjectServiceFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Project> _projectRepository;

    public UpdateProjectServiceFactory(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _projectRepository = projectRepository;
    }

    public IOrchestrator Create(CompletionHeader header) =>
        new UpdateProjectService(_errorHandler, _logAgent, _projectRepository, header);
}

internal class UpdateProjectService : Orchestrator
{
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly CompletionHeader _header;
    /// <summary>
    /// _componentToAdd is set only by the add handler. _commandToExecute is set directly by the
    /// remove and rename handlers, or by CheckComponentSupport for adds, and every pivoting step
    /// unwraps it.
    /// </summary>
    private Option<ProjectComponent> _componentToAdd;
    private Option<AggregateCommand> _commandToExecute;

    public UpdateProjectService(IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository,
        CompletionHeader header) : base(errorHandler, logAgent)
    {
        _projectRepository = projectRepository;
        _header = header;

        RegisterHandler<ConfigureForAddComponent>(Handle);
        RegisterHandler<ConfigureForRemoveComponent>(Handle);
        RegisterHandler<ConfigureForChangeComponentInstanceName>(Handle);
    }

    private void Handle(ConfigureForAddComponent c)
    {
        _componentToAdd = c.ComponentToAdd;
        
        // AddComponentToProject unwraps the command that CheckComponentSupport stores, so the
        // check is registered ahead of it.
        AddReadOnlyStep("CheckComponentSupport", CheckComponentSupport);
        AddPivotingStep("AddComponentToProject", AddComponentToProject);
    }

    private void Handle(ConfigureForRemoveComponent c)
    {
        _commandToExecute = new RemoveComponent(c.ComponentUId);

        AddPivotingStep("RemoveComponentFromProject", RemoveComponentFromProject);
    }

    private void Handle(ConfigureForChangeComponentInstanceName c)
    {
        _commandToExecute = new ChangeComponentInstanceName(c.ComponentUId, c.NewInstanceName);

        AddPivotingStep("ChangeComponentInstanceName", ChangeComponentInstanceName);
    }

    private Task ChangeComponentInstanceName()
    {
        var aggregateCommand = _commandToExecute.Unwrap();
        return UpdateProject(aggregateCommand);
    }

    /// <summary>
    /// Throws InvalidOperationException when no component was configured. Each supported kind needs
    /// exactly one file name, because Single throws on zero or several. For example, a
    /// ProgramComponent with one file becomes AddProgram with that file, its instance name and a
    /// DebuggableComponent built from its unique id and plugin URN; functions and function blocks
    /// carry no instance name. Any other kind maps to None, and the saga is rejected with a message
    /// naming the component.
    /// </summary>
    private Task CheckComponentSupport() =>
        _componentToAdd
            .ThrowIfNone<InvalidOperationException>()
            .Bind(component =>
            {
                Option<AggregateCommand> result = component switch
                {
                    ProgramComponent c => new AddProgram(new Program(c.FileNames.Single(), c.InstanceName, new DebuggableComponent(c.UniqueId, c.PluginUrn))),
                    FunctionComponent f => new AddFunction(new Function(f.FileNames.Single(), new DebuggableComponent(f.UniqueId, f.PluginUrn))),
                    FunctionBlockComponent p => new AddFunctionBlock(new FunctionBlock(p.FileNames.Single(), new DebuggableComponent(p.UniqueId, p.PluginUrn))),
                    _ => None
                };
                return result.IfNone(() => RejectSaga(string.Format(Properties.Resources.ComponentReplicationNotSupported, component)));
            })
            .Tap(command => { _commandToExecute = command; })
            .Tap(_ => ContinueSaga());

    private Task AddComponentToProject()
    {
        var aggregateCommand = _commandToExecute.Unwrap();
        return UpdateProject(aggregateCommand);
    }

    private Task RemoveComponentFromProject()
    {
        var aggregateCommand = _commandToExecute.Unwrap();
        return UpdateProject(aggregateCommand);
    }

    /// <summary>
    /// The project is changed inside the repository's UpdateProject message: the lambda runs the
    /// command on the project, success continues the saga, and failure goes to SagaFailure.
    /// </summary>
    private Task UpdateProject(AggregateCommand aggregateCommand) =>
        _projectRepository.Send(new UpdateProject(
            project => Task.CompletedTask.Then(() => project.Execute(aggregateCommand)),
            _ => ContinueSaga(),
            SagaFailure));

    /// <summary>
    /// Completion, failure and rejection all complete the header, so whoever waits on it is
    /// released no matter how the saga ends.
    /// </summary>
    protected override Task OnSagaCompleted()
        => Task.CompletedTask.Then(_header.Complete);

    protected override Task OnSagaFailed()
        => Task.CompletedTask.Then(_header.Complete);

    protected override Task OnSagaRejected()
        => Task.CompletedTask.Then(_header.Complete);
}
