/*
 * Registers every service, factory, repository and agent of online mode in singleton scope, so the
 * kernel holds one shared instance of each. The session, project and task repositories therefore
 * keep their state for the kernel's lifetime. The polling dispatcher's flag and generation counter
 * are shared by everything that sends it messages. The host objects these bindings depend on, such
 * as the error and log agents, are not bound here; the composition root adds them to the kernel
 * after this module loads.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Ninject;
using Ninject.Modules;
using OnlineMode.Application.Messages;
using OnlineMode.Application;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.ExecuteDebuggerCommandSaga;
using OnlineMode.Application.LinkProgramToTaskSaga;
using OnlineMode.Application.DAL;
using OnlineMode.Application.PollBreakpointsSaga;
using OnlineMode.Application.RenameProjectComponent;
using OnlineMode.Application.RenameTaskSaga;
using OnlineMode.Application.ResetSaga;
using OnlineMode.Application.UnlinkProgramFromTaskSaga;
using OnlineMode.Application.UpdateProjectSaga;
using OnlineMode.Application.UpdatePollingVariablesSaga;
using OnlineMode.Infrastructure;
using System;

namespace OnlineMode;

internal class InjectModule : NinjectModule
{
    public override void Load()
    {
        Bind<IRepositoryAgent<Session>>().To<SessionRepository>().InSingletonScope();
        Bind<IUpdateVariableCollectionService>().To<UpdateVariableCollectionService>().InSingletonScope();
        // ToMethod runs on first request, by which time the composition root has bound the error
        // and log agents this factory reads from the kernel. The singleton scope means the
        // handlers are started only once.
        Bind<IDomainHandlers>().ToMethod(c => Agents.StartDomainHandlers(
            c.Kernel.Get<AgentModel.Contract.IAgent<Exception>>(),
            c.Kernel.Get<AgentModel.Contract.IAgent<AgentModel.Contract.LogMessage>>())).InSingletonScope();
        // Because there is one shared dispatcher, a StartPoll from any saga or service reaches the
        // same polling loop and the same generation counter.
        Bind<AgentModel.Contract.IAgent<OnlineMode.Application.Messages.IPollingVariableDispatcherMessage>>()
            .To<OnlineMode.Infrastructure.PollingVariableDispatcher>()
            .InSingletonScope();
        // The dispatcher receives this poll service and the delay service through its constructor,
        // so both are resolved along with it.
        Bind<IPollOnlineVariableService>().To<PollOnlineVariableService>().InSingletonScope();
        // Replacing this binding changes how the dispatcher waits between poll rounds.
        Bind<IDelayService>().To<DelayService>().InSingletonScope();
        Bind<IChangeVariableValueService>().To<ChangeVariableValueService>().InSingletonScope();
        Bind<IWritePreparedValuesServiceFactory>().To<WritePreparedValuesServiceFactory>().InSingletonScope();
        Bind<IUnforceVariablesService>().To<UnforceVariablesService>().InSingletonScope();
        Bind<IDisableOnlineModeServiceFactory>().To<DisableOnlineModeServiceFactory>().InSingletonScope();
        Bind<IEnableOnlineModeServiceFactory>().To<EnableOnlineModeServiceFactory>().InSingletonScope();
        Bind<IInitializeComponentBreakpointsFactory>().To<InitializeComponentBreakpointsFactory>().InSingletonScope();
        Bind<IUpdateProjectServiceFactory>().To<UpdateProjectServiceFactory>().InSingletonScope();
        Bind<IProjectCreationStartedEventHandler>().To<ProjectCreationStartedEventHandler>().InSingletonScope();
        Bind<IRepositoryAgent<Project>>().To<ProjectRepository>().InSingletonScope();
        // Started lazily in the same way as the domain handlers, from the kernel's error and log
        // agents and the value 20000.
        Bind<IMessageDispatcherWithConfirmation>().ToMethod(c => Agents.StartMessageDispatcherWithConfirmation(
            c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>(), 20000))
            .InSingletonScope();
        Bind<IAddNewBreakpointFactory>().To<AddNewBreakpointServiceFactory>().InSingletonScope();
        Bind<IResetServiceFactory>().To<ResetServiceFactory>().InSingletonScope();
        Bind<ISuspendDebuggerServiceFactory>().To<SuspendDebuggerServiceFactory>().InSingletonScope();
        Bind<ILinkProgramToTaskServiceFactory>().To<LinkProgramToTaskServiceFactory>().InSingletonScope();
        Bind<IRepositoryAgent<TaskAggregate>>().To<TaskRepository>().InSingletonScope();
        Bind<IUnlinkProgramFromTaskServiceFactory>().To<UnlinkProgramFromTaskServiceFactory>().InSingletonScope();
        Bind<IExecuteDebuggerCommandOrchestratorFactory>().To<ExecuteDebuggerCommandOrchestratorFactory>()
            .InSingletonScope();
        Bind<IRenameTaskServiceOrchestratorFactory>().To<RenameTaskServiceOrchestratorFactory>()
            .InSingletonScope();
        Bind<IRenameProjectComponentServiceFactory>().To<RenameProjectComponentServiceFactory>()
            .InSingletonScope();
        Bind<IRemoveBreakpointsServiceFactory>().To<RemoveBreakpointServiceFactory>()
            .InSingletonScope();
        Bind<IShowDebuggerLocationServiceFactory>().To<ShowDebuggerLocationServiceFactory>().InSingletonScope();
        Bind<IPollBreakpointsServiceFactory>().To<PollBreakpointsServiceFactory>()
            .InSingletonScope();
        Bind<IUpdatePollingVariablesOrchestratorFactory>().To<UpdatePollingVariablesOrchestratorFactory>()
            .InSingletonScope();
    }
}
