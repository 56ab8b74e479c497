/*
 * One factory per component kind; each builds an AddComponentOrchestrator with the creation
 * service of its kind. AddNewProjectComponentOrchestrator picks the factory by the kind of the
 * target component.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;

/// <summary>
/// Every marker interface below except IPouComponentsOrchestratorFactory derives from
/// IAddComponentOrchestratorFactory and adds no members, so
/// AddNewProjectComponentOrchestratorFactory can take one factory per kind as separate parameters.
/// The concrete factories derive from AddComponentOrchestratorFactory, which holds the shared
/// dependencies and makes a new AddComponentOrchestrator on each Create. The subclasses differ only
/// in the creation service they pass up. Two of them build that service themselves: configurator
/// devices wrap an injected agent in AgentCreationService, and devices use a new
/// ProjectFileComponentService.
/// </summary>
public interface IAddComponentOrchestratorFactory
{
    /// <summary>
    /// Returns a new orchestrator for one add; AddNewProjectComponentOrchestrator starts it.
    /// </summary>
    IOrchestrator Create(AddComponentContext context);
}

/// <summary>
/// Chosen for programs, functions and function blocks.
/// </summary>
public interface IAddPouComponentOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Chosen for tasks.
/// </summary>
public interface ITaskOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Chosen for task managers.
/// </summary>
public interface ITaskManagerOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Communication interfaces (the "communications" of a device).
/// </summary>
public interface ICommunicationsOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Communication components (protocols on an interface).
/// </summary>
public interface ICommunicationComponentOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Chosen for components of kind ConfiguratorDevice.
/// </summary>
public interface IConfiguratorDeviceOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// Devices, and components of groups ProjectTree does not know.
/// </summary>
public interface IDeviceOrchestratorFactory : IAddComponentOrchestratorFactory;

/// <summary>
/// A POU folder of the tree; the shipped targets attach POUs to devices directly.
/// </summary>
public interface IPouComponentsOrchestratorFactory;

/// <summary>
/// Holds the dependencies every kind shares; creationService is the only one the subclasses vary.
/// </summary>
internal abstract class AddComponentOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Project> projectRepository,
    IMessageBus messageBus,
    IComponentCreationService creationService,
    IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler,
    ITaskManagerAddedEventHandler taskManagerAddedHandler) : IAddComponentOrchestratorFactory
{
    /// <summary>
    /// Each orchestrator gets its own context, with the command, the place and the completion
    /// callback; only the injected services are shared between calls.
    /// </summary>
    public IOrchestrator Create(AddComponentContext context) =>
        new AddComponentOrchestrator(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames,
            pouAddedHandler, taskManagerAddedHandler, context);
}

/// <summary>
/// Takes the concrete CreatePouComponentService, which writes the .st source file and sets
/// FileNames.
/// </summary>
internal sealed class AddPouComponentOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    CreatePouComponentService creationService, IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames, pouAddedHandler,
        taskManagerAddedHandler), IAddPouComponentOrchestratorFactory;

/// <summary>
/// Receives the task creation service through its marker interface.
/// </summary>
internal sealed class TaskOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    IAddNewTaskComponentService creationService, IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames, pouAddedHandler,
        taskManagerAddedHandler), ITaskOrchestratorFactory;

/// <summary>
/// Takes the concrete CreateTaskManagerComponentService, which has no marker interface of its own.
/// </summary>
internal sealed class TaskManagerOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    CreateTaskManagerComponentService creationService, IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames, pouAddedHandler,
        taskManagerAddedHandler), ITaskManagerOrchestratorFactory;

/// <summary>
/// Receives the communication interface creation service through its marker interface.
/// </summary>
internal sealed class CommunicationsOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    IAddCommunicationInterfaceService creationService, IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames, pouAddedHandler,
        taskManagerAddedHandler), ICommunicationsOrchestratorFactory;

/// <summary>
/// Receives the communication component creation service through its marker interface.
/// </summary>
internal sealed class CommunicationComponentOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    IAddCommunicationComponentService creationService, IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, creationService, uniqueNames, pouAddedHandler,
        taskManagerAddedHandler), ICommunicationComponentOrchestratorFactory;

/// <summary>
/// The agent injected under AddConfiguratorDeviceComponentService is wrapped so that Prepare sends
/// it PrepareComponent and awaits the result its callback delivers.
/// </summary>
internal sealed class ConfiguratorDeviceOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    [InjectAgent(InjectingAgentType.AddConfiguratorDeviceComponentService)] IAgent creationAgent,
    IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, new AgentCreationService(creationAgent), uniqueNames,
        pouAddedHandler, taskManagerAddedHandler), IConfiguratorDeviceOrchestratorFactory;

/// <summary>
/// Takes no creation service: devices and kinds the switch does not name get a new
/// ProjectFileComponentService, which answers the snapshot unchanged.
/// </summary>
internal sealed class DeviceOrchestratorFactory(
    IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Project> projectRepository, IMessageBus messageBus,
    IGenerateProjectComponentUniqueNameService uniqueNames,
    IDomainEventHandler<PouAdded> pouAddedHandler, ITaskManagerAddedEventHandler taskManagerAddedHandler)
    : AddComponentOrchestratorFactory(errorHandler, logAgent, projectRepository, messageBus, new ProjectFileComponentService(), uniqueNames,
        pouAddedHandler, taskManagerAddedHandler), IDeviceOrchestratorFactory;

/// <summary>
/// Implements an interface that declares no members, so it has none itself.
/// </summary>
internal sealed class PouComponentsOrchestratorFactory : IPouComponentsOrchestratorFactory;
