/*
 * Registers the project-tree services in a Ninject module, each in singleton scope, so every
 * interface maps to one shared instance per kernel. Several classes are bound to the non-generic
 * IAgent and are told apart only by a metadata entry keyed by the full name of
 * InjectAgentAttribute. Any request for plain IAgent without a metadata constraint would therefore
 * be ambiguous. Factory-based bindings pull the host's error and log agents from the kernel when
 * they are first activated. Those agents are bound by CompositionRoot after this module loads,
 * which is why the lambdas read them lazily instead of at Load.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;
using ProjectTree.Application;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.ApplicationLayer.ChangeFileNameByComponentNameSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewComponentSaga;
using ProjectTree.Application.ApplicationLayer.CreateNewProjectSaga;
using ProjectTree.Application.ApplicationLayer.LinkProgramToTaskSaga;
using ProjectTree.Application.ApplicationLayer.OnlineMode;
using ProjectTree.Application.ApplicationLayer.OpenProjectSaga;
using ProjectTree.Application.ApplicationLayer.RemoveCommunicationComponentSaga;
using ProjectTree.Application.ApplicationLayer.SyncComponentNameSaga;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.FileSystem;
using ProjectTree.DAL;
using ProjectTree.Infrastructure.Adapters;
using ProjectTree.Infrastructure.Details;
using ProjectTree.Infrastructure.Details.DeviceTarget;
using System;
using TargetParser;

namespace ProjectTree;

internal class InjectModule : NinjectModule
{
    public override void Load()
    {
        // The same string is used as the metadata key on every tagged IAgent binding below; the !
        // only suppresses the nullable warning on FullName.
        string injectingAttributeName = typeof(InjectAgentAttribute).FullName!;
        Bind<IRepositoryAgent<Project>>()
            .To<ProjectRepository>()
            .InSingletonScope();

        Bind<IRepositoryAgent<DeviceTarget>>()
            .To<DeviceTargetRepository>()
            .InSingletonScope();

        Bind<MessageAdapter>()
            .ToSelf().InSingletonScope();

        Bind<IAddPouComponentOrchestratorFactory>()
            .To<AddPouComponentOrchestratorFactory>()
            .InSingletonScope();

        Bind<IAddCommunicationComponentService>()
            .To<AddCommunicationComponentService>()
            .InSingletonScope();

        Bind<IAddCommunicationInterfaceService>()
            .To<AddCommunicationInterfaceService>()
            .InSingletonScope();

        Bind<IAddNewTaskComponentService>()
            .To<AddNewTaskComponentService>()
            .InSingletonScope();

        Bind<IGenerateProjectComponentUniqueNameService>()
            .To<GenerateProjectComponentUniqueNameService>()
            .InSingletonScope();

        // StartDomainHandlers runs once, on first resolution rather than during Load. At that
        // point the error and log agents bound by CompositionRoot are already present in the
        // kernel.
        Bind<IDomainHandlers>().ToMethod(c =>
                Agents.StartDomainHandlers(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>()))
            .InSingletonScope();

        // The InjectingAgentType value in the metadata is what separates this IAgent binding from
        // the other IAgent bindings in the module. Reusing a value would make two bindings match
        // the same request.
        Bind<IAgent>()
            .To<BuildProjectService>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.BuildProjectService)
            .InSingletonScope();

        Bind<IAgent>()
            .To<WriteProjectToDeviceService>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.WriteProjectToDeviceService)
            .InSingletonScope();

        // The two-interface Bind shares one FileSystemManager singleton between both services.
        // Messages sent as an agent and calls through IFileSystemManager therefore reach the same
        // instance.
        Bind<IAgent<FileSystemManagerMessage>, IFileSystemManager>()
            .To<FileSystemManager>()
            .InSingletonScope();

        // The chain yields null, and CommandLineArguments receives null, when there is no current
        // Avalonia application or when its lifetime is not a classic desktop lifetime. Because
        // this is a singleton, the args are captured the first time it is resolved.
        Bind<CommandLineArguments>().ToMethod(_ => new CommandLineArguments(
            (Avalonia.Application.Current?
                .ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.Args))
            .InSingletonScope();

        Bind<IAgent>()
            .To<ProjectSerializer>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.ProjectSerializer)
            .InSingletonScope();

        Bind<IAgent>()
            .To<LoadTargetsService>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.LoadTargetsService)
            .InSingletonScope();

        Bind<IFindTargetsFilenamesService>()
            .To<FindTargetFilenamesService>()
            .InSingletonScope();

        Bind<IAgent>()
            .To<TargetSerializer>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.TargetSerializer)
            .InSingletonScope();

        // Started through Agents with the kernel's error and log agents, like the domain handlers.
        // The instance lives for the kernel's lifetime.
        Bind<ISequentiallyMessageDispatcher>()
            .ToMethod(c => Agents.StartSequentiallyMessageDispatcher(
                c.Kernel.Get<IAgent<Exception>>(),
                c.Kernel.Get<IAgent<LogMessage>>()))
            .InSingletonScope();

        // This is a separate singleton from the sequential dispatcher, built by a different Agents
        // factory that takes one extra argument.
        Bind<IMessageDispatcherWithConfirmation>()
            .ToMethod(c => Agents.StartMessageDispatcherWithConfirmation(
                c.Kernel.Get<IAgent<Exception>>(),
                c.Kernel.Get<IAgent<LogMessage>>(),
                7000))
            .InSingletonScope();

        // Bound ToSelf so that injecting the concrete class type yields one shared instance
        // instead of a fresh one per request.
        Bind<CreatePouComponentService>().ToSelf().InSingletonScope();
        Bind<ICreatePortService>().To<CreatePortService>().InSingletonScope();
        Bind<CreateTaskManagerComponentService>().ToSelf().InSingletonScope();
        // Each event handler is registered under an interface specific to its event type. A
        // consumer asking for the handler of PouAdded or of a task manager addition receives
        // exactly this class.
        Bind<IDomainEventHandler<PouAdded>>().To<PouAddedEventHandler>().InSingletonScope();
        Bind<ITaskManagerAddedEventHandler>().To<TaskManagerAddedEventHandler>().InSingletonScope();
        Bind<ITargetParser>().To<Parser>().InSingletonScope();

        // The generic IAgent<T> is keyed by event type, so these three link-related handlers need
        // no metadata to stay distinct.
        Bind<IAgent<ProgramsLinkedToTask>>().To<ProgramsLinkedToTaskEventHandler>()
            .InSingletonScope();
        Bind<IAgent<ProgramUnlinkedFromTask>>().To<ProgramUnlinkedFromTaskEventHandler>()
            .InSingletonScope();
        Bind<IAgent<ProgramLinkOrderChanged>>().To<ProgramLinkOrderChangedEventHandler>().InSingletonScope();


        // This is tagged like the other IAgent agents. Changing its InjectingAgentType value
        // changes which injection point receives it.
        Bind<IAgent>()
           .To<EnableOnlineModeService>()
           .WithMetadata(injectingAttributeName, InjectingAgentType.EnableOnlineModeAgent)
           .InSingletonScope();

        Bind<IAddNewProjectComponentOrchestratorFactory>().To<AddNewProjectComponentOrchestratorFactory>()
            .InSingletonScope();

        Bind<ICreateComponentResultAdapter>().To<CreateNewComponentResultAdapter>()
            .InSingletonScope();

        Bind<IAgent>()
           .To<StartDevicePollingService>()
           .WithMetadata(injectingAttributeName, InjectingAgentType.StartDevicePollingAgent)
           .InSingletonScope();

        // Resolved by the ComponentNameChanged event type, so only one handler may be bound for
        // that event.
        Bind<IAgent<ComponentNameChanged>>()
            .To<ComponentNameChangedEventHandler>()
            .InSingletonScope();

        Bind<IAgent>()
            .To<AddConfiguratorDeviceComponentService>()
            .WithMetadata(injectingAttributeName, InjectingAgentType.AddConfiguratorDeviceComponentService)
            .InSingletonScope();

        // FortProxy is reachable only through IAgent<IFortProxyMessage>, as a single shared
        // instance.
        Bind<IAgent<IFortProxyMessage>>()
            .To<FortProxy>()
            .InSingletonScope();

        // Each orchestrator factory interface maps to one shared factory instance. Swapping an
        // implementation here changes it for every consumer of that interface.
        Bind<ITaskOrchestratorFactory>().To<TaskOrchestratorFactory>().InSingletonScope();
        Bind<ITaskManagerOrchestratorFactory>().To<TaskManagerOrchestratorFactory>().InSingletonScope();
        Bind<ICommunicationComponentOrchestratorFactory>().To<CommunicationComponentOrchestratorFactory>()
            .InSingletonScope();
        Bind<ICommunicationsOrchestratorFactory>().To<CommunicationsOrchestratorFactory>().InSingletonScope();
        Bind<IPouComponentsOrchestratorFactory>().To<PouComponentsOrchestratorFactory>().InSingletonScope();

        Bind<IRemoveComponentOrchestratorFactory>().To<RemoveComponentOrchestratorFactory>()
            .InSingletonScope();

        Bind<IConfiguratorDeviceOrchestratorFactory>().To<ConfiguratorDeviceOrchestratorFactory>()
            .InSingletonScope();

        Bind<IDeviceOrchestratorFactory>().To<DeviceOrchestratorFactory>().InSingletonScope();

        // The interface and class names differ here; the mapping is taken exactly as written.
        Bind<IOpenProjectOrchestratorFactory>().To<ProjectOrchestratorFactory>().InSingletonScope();

        Bind<IImportTagsOrchestratorFactory>().To<ImportTagsOrchestratorFactory>()
            .InSingletonScope();

        Bind<IRenameComponentServiceFactory>().To<RenameComponentServiceFactory>().InSingletonScope();

        Bind<IRollbackComponentChangesFactory>().To<RollbackComponentChangesServiceFactory>()
            .InSingletonScope();

        Bind<ILinkProgramsToTaskOrchestratorFactory>().To<LinkProgramsToTaskOrchestratorFactory>()
            .InSingletonScope();

        Bind<ISyncComponentNameOrchestratorFactory>().To<SyncComponentNameOrchestratorFactory>()
            .InSingletonScope();

        Bind<IChangeFileNameByComponentNameOrchestratorFactory>()
            .To<ChangeFileNameByComponentNameOrchestratorFactory>()
            .InSingletonScope();

        Bind<IUnlinkProgramFromTaskOrchestratorFactory>().To<UnlinkProgramFromTaskOrchestratorFactory>()
            .InSingletonScope();

        Bind<IRemoveCommunicationComponentOrchestratorFactory>()
            .To<RemoveCommunicationComponentOrchestratorFactory>()
            .InSingletonScope();

        // Project creation, reset and save factories are likewise shared across all callers.
        Bind<ICreateNewProjectOrchestratorFactory>().To<CreateNewProjectOrchestratorFactory>()
            .InSingletonScope();

        Bind<IResetServiceFactory>().To<ResetServiceFactory>().InSingletonScope();
        Bind<ISaveProjectServiceFactory>().To<SaveProjectServiceFactory>().InSingletonScope();
        // This is the last binding. Every interface needed anywhere in MessageAdapter's dependency
        // graph must be bound in this module or in CompositionRoot, or resolving the adapter fails
        // at startup.
        Bind<ICheckComponentAddingPossibilityService>().To<CheckComponentAddingPossibilityService>()
            .InSingletonScope();
    }
}
