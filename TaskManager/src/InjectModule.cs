/*
 * Registers the plug-in's adapters, presenters, document factories, services, repositories and
 * background agents with Ninject. Most are singletons, so one instance is shared across the
 * kernel, while presenters and the confirmation dispatcher are transient and are built anew on
 * each request. Agent bindings carry a metadata entry keyed by the InjectAgentAttribute full name,
 * which is what sets apart bindings that share IAgent and IReplyAgent. Agents created by factory
 * methods fetch the error and log agents from the kernel, so those must be bound before they are
 * first resolved.
 */
using Ninject;
using Ninject.Modules;
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using TaskManager.Application;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Infrastructure.Details;
using TaskManager.Infrastructure.Adapters;
using TaskManager.Infrastructure.Adapters.PresenterManagers;
using TaskManager.Application.AddTaskToManagerSaga;
using TaskManager.DAL;
using TargetParser;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager;

internal class InjectModule : NinjectModule
{
    public override void Load()
    {
        // The attribute's full type name is the metadata key for every agent binding; FullName is
        // non-null for an ordinary named class, hence the null-forgiving operator.
        var key = typeof(InjectAgentAttribute).FullName!;
        Bind<TaskMessageAdapter>().ToSelf().InSingletonScope();
        Bind<TaskManagerMessageAdapter>().ToSelf().InSingletonScope();
        // Transient scope gives each document its own presenter, unlike the singleton adapters and
        // factories around it.
        Bind<TaskManagerPresenter>().ToSelf().InTransientScope();
        Bind<TaskPresenter>().ToSelf().InTransientScope();
        Bind<TaskDocumentFactory>().ToSelf().InSingletonScope();
        Bind<TaskManagerDocumentFactory>().ToSelf().InSingletonScope();
        Bind<IAddNewTaskService>().To<AddNewTaskService>().InSingletonScope();
        Bind<IAddNewProgramServiceFactory>().To<AddNewProgramServiceFactory>().InSingletonScope();
        Bind<IAddNewTaskManagerService>().To<AddNewTaskManagerService>().InSingletonScope();
        Bind<IResetAllService>().To<ResetAllService>().InSingletonScope();
        Bind<IOpenTaskManagerService>().To<OpenTaskManagerInEditorService>().InSingletonScope();
        Bind<IOpenTaskInEditorService>().To<OpenTaskInEditorService>().InSingletonScope();
        Bind<IAddTaskToManagerServiceFactory>().To<AddTaskToManagerServiceFactory>().InSingletonScope();
        Bind<ILinkProgramsToTaskService>().To<LinkProgramsToTaskService>().InSingletonScope();
        Bind<ISaveTaskService>().To<SaveTaskService>().InSingletonScope();
        Bind<IRenameTaskService>().To<RenameTaskService>().InSingletonScope();
        
        // Each aggregate type has one repository agent for the whole kernel, so every service
        // injected with it works against the same instance.
        Bind<IRepositoryAgent<TaskAggregate>>().To<TaskRepository>().InSingletonScope();
        Bind<IRepositoryAgent<TaskManagerAggregate>>().To<TaskManagerRepository>().InSingletonScope();
        Bind<IRepositoryAgent<Program>>().To<ProgramRepository>().InSingletonScope();
        // Singleton scope means this factory runs once, on first request, and the started event
        // store then lives as long as the kernel.
        Bind<IEventStore>().ToMethod(Context =>
        {
            return Agents.StartEventStore(Context.Kernel.Get<IAgent<Exception>>(),
                Context.Kernel.Get<IAgent<LogMessage>>(), 1);
        }).InSingletonScope();
        // Started lazily like the event store, with the same error and log agents.
        Bind<IDomainHandlers>().ToMethod(Context =>
        {
            return Agents.StartDomainHandlers(Context.Kernel.Get<IAgent<Exception>>(),
                Context.Kernel.Get<IAgent<LogMessage>>());
        }).InSingletonScope();
        // Listing three services in one Bind makes them share a single binding, so IAgent,
        // IReplyAgent and the concrete type all resolve to one shared manager instance.
        Bind<IAgent, IReplyAgent, TaskPresenterManager>().To<TaskPresenterManager>().InSingletonScope()
            .WithMetadata(key, InjectingAgentType.TaskPresenterManager);
        Bind<IAgent, IReplyAgent, TaskManagerPresenterManager>().To<TaskManagerPresenterManager>().InSingletonScope()
            .WithMetadata(key, InjectingAgentType.TaskManagerPresenterManager);
        // Being transient, every injection of this interface starts a separate dispatcher rather
        // than sharing one.
        Bind<IMessageDispatcherWithConfirmation>().ToMethod(Context =>
            {
                return Agents.StartMessageDispatcherWithConfirmation(Context.Kernel.Get<IAgent<Exception>>(),
                    Context.Kernel.Get<IAgent<LogMessage>>(), 7000);
            }).InTransientScope();
        // TaskSerializer is bound only as IAgent and IReplyAgent, so its metadata value is what
        // tells it apart from the two presenter managers bound to the same interfaces.
        Bind<IAgent, IReplyAgent>().To<TaskSerializer>().InSingletonScope()
            .WithMetadata(key, InjectingAgentType.TaskSerializer);
        Bind<IRemoveTaskService>().To<RemoveTaskService>().InSingletonScope();
        Bind<IRemoveProgramService>().To<RemoveProgramService>().InSingletonScope();
        Bind<IRenameProgramService>().To<RenameProgramService>().InSingletonScope();
        Bind<IOpenTaskFromFileService>().To<OpenTaskFromFileService>().InSingletonScope();
        Bind<ITargetParser>().To<Parser>().InSingletonScope();
        Bind<IFileSystemService>().To<FileSystemService>().InSingletonScope();
        Bind<IBuildTaskService>().To<BuildTaskService>().InSingletonScope();
        Bind<IChangeTaskParameterService>().To<ChangeTaskParameterService>().InSingletonScope();
        Bind<IRollbackTaskOrchestratorFactory>().To<RollbackTaskOrchestratorFactory>().InSingletonScope();
        Bind<IUnlinkProgramFromTaskService>().To<UnlinkProgramFromTaskService>().InSingletonScope();
        Bind<IVerifyTaskService>().To<VerifyTaskService>().InSingletonScope();
    }
}
