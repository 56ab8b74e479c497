/*
 * The handlers of the added-component domain events. PouAddedEventHandler publishes
 * PouComponentAddedEvent (OnlineMode adds the POU to its mirror of the project); a task manager
 * has no bus form, so TaskManagerAddedEventHandler has nothing to publish.
 */
using AgentModel;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Messages.Events;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

public interface ITaskManagerAddedEventHandler : IDomainEventHandler<TaskManagerAdded>;

internal sealed class PouAddedEventHandler(IRepositoryAgent<Project> projectRepository, IMessageBus messageBus) : IDomainEventHandler<PouAdded>
{
    public async Task Handle(PouAdded @event)
    {
        var project = await projectRepository.Load();
        if (project.IsSome && BusEvents.ToBusComponent(@event.Component, project.Unwrap()) is { } component)
            await messageBus.Send(new PouComponentAddedEvent(component));
    }
}

internal sealed class TaskManagerAddedEventHandler : ITaskManagerAddedEventHandler
{
    public Task Handle(TaskManagerAdded @event) => Task.CompletedTask;
}
