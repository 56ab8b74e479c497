/*
 * Base of the agents that apply what a plug-in reports (through PluginsBridge events) to the
 * project: each message becomes one change of the project; the bus events of the change are
 * published, a refused change goes to the error agent.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer;

internal abstract class ProjectChangeAgent<TMessage> : BaseAgent<TMessage>
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IMessageBus _messageBus;

    protected ProjectChangeAgent(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _projectRepository = projectRepository;
        _messageBus = messageBus;
    }

    protected async Task Change(Func<Project, Result<Unit>> change)
    {
        var result = await _projectRepository.Update(change);
        if (result.Events.IsFailed)
        {
            await _errorHandler.Send(result.Events.Error);
            return;
        }

        foreach (var message in BusEvents.From(result.Events.Value, result.Project!))
            await _messageBus.Send(message);
    }
}

/// <summary>
/// A plug-in renamed a component: the project follows (unique-name rule, a program's links
/// follow), and ComponentNameChangedEvent goes out.
/// </summary>
internal sealed class ComponentNameChangedEventHandler : ProjectChangeAgent<Domain.Events.ComponentNameChanged>
{
    public ComponentNameChangedEventHandler(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : base(errorHandler, logAgent, projectRepository, messageBus)
    {
        RegisterHandler<Domain.Events.ComponentNameChanged>(c => Change(project => project.Rename(c.ComponentUId, c.NewName)));
    }
}
