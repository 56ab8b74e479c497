/*
 * Registers the plugin's services, repositories, serializer, parser and message dispatchers in the
 * kernel. Most of these bindings are singletons shared by every editor tab. The exceptions are
 * EditorPresenter and the sequential dispatcher, which are built anew on each resolution. Two
 * different classes are bound to IAgent, so each agent binding carries metadata that tells them
 * apart. The dispatcher factories depend on the error and log agents, which CompositionRoot binds
 * after this module loads. This works only because those factories run lazily, at first
 * resolution.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Ninject;
using Ninject.Modules;
using StandardComponentEditor.Application;
using StandardComponentEditor.Application.Domain;
using StandardComponentEditor.Application.Domain.Component;
using StandardComponentEditor.Application.Domain.Parameter;
using StandardComponentEditor.Application.Domain.Variable;
using StandardComponentEditor.DAL;
using StandardComponentEditor.Infrastructure;
using StandardComponentEditor.Infrastructure.Adapters;
using System;
using TargetParser;

namespace StandardComponentEditor;

class InjectModule : NinjectModule
{
    public override void Load()
    {
        // The attribute's full type name is the metadata key. Each agent binding stores an
        // InjectingAgentType value under this key: Message, Repository or Serialize.
        var agentFilter = typeof(InjectAgentAttribute).FullName!;
        Bind<MessageAdapter>().ToSelf().InSingletonScope();
        // EditorPresenter is transient so that each opened tab gets its own presenter.
        Bind<EditorPresenter>().ToSelf().InTransientScope();
        Bind<IBuildComponentService>().To<BuildComponentService>().InSingletonScope()
            .WithMetadata(agentFilter, InjectingAgentType.Message);
        Bind<IAddNewComponentService>().To<AddNewComponentService>().InSingletonScope();
        Bind<IAddNewVariableService>().To<AddNewVariableService>().InSingletonScope();
        Bind<IRepositoryAgent<Parameter>>().To<ParameterRepository>().InSingletonScope();
        // VariableRepository is bound to both IAgent and IReplyAgent in one singleton binding, so
        // both interfaces resolve to the same repository instance.
        Bind<IAgent,IReplyAgent>().To<VariableRepository>().InSingletonScope()
            .WithMetadata(agentFilter, InjectingAgentType.Repository);
        // This binding is transient, so each resolution calls StartSequentiallyMessageDispatcher
        // and starts a new dispatcher. Each new dispatcher receives the host's error and log
        // agents.
        Bind<ISequentiallyMessageDispatcher>().ToMethod(c => 
          Agents.StartSequentiallyMessageDispatcher(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>())).InTransientScope();
        Bind<IShowParametersInEditorService>().To<ShowParametersInEditorService>().InSingletonScope();
        Bind<IShowVariableNamesService>().To<ShowVariableNamesService>().InSingletonScope();
        Bind<IUpdateParameterValueService>().To<UpdateParameterValueService>().InSingletonScope();
        Bind<IUpdateParameterDefaultValueService>().To<UpdateParameterDefaultValueService>().InSingletonScope();
        Bind<IRemoveVariableService>().To<RemoveVariableService>().InSingletonScope();
        Bind<IDomainEventHandler<VariableChanged>>().To<VariableChangedEventHandler>().InSingletonScope();
        Bind<IResetAllService>().To<ResetAllService>().InSingletonScope();
        Bind<IParameterValueConverter>().To<ParameterValueConverter>().InSingletonScope();
        
        // AgentModel's DomainHandlers is internal to it: started through Agents, as 017 and 020 do.
        Bind<IDomainHandlers>().ToMethod(c =>
            Agents.StartDomainHandlers(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>())).InSingletonScope();
        Bind<IValidateParameterService>().To<ValidateParameterService>().InSingletonScope();
        // ParameterSerializer is the second IAgent binding, and its Serialize metadata separates
        // it from VariableRepository.
        Bind<IAgent>().To<ParameterSerializer>().InSingletonScope()
            .WithMetadata(agentFilter, InjectingAgentType.Serialize);
        Bind<ISaveParametersService>().To<SaveParametersService>().InSingletonScope();
        Bind<IInitializeComponentFromFileService>().To<InitializeComponentFromFileService>().InSingletonScope();
        Bind<IRollbackParameterChangesService>().To<RollbackParameterChangesService>().InSingletonScope();
        // Unlike the sequential dispatcher, this binding is a singleton, so a single parallel
        // dispatcher is started and shared.
        Bind<IParallelMessageDispatcherByType>().ToMethod(c => 
            Agents.StartParallelMessageDispatcherByType(c.Kernel.Get<IAgent<Exception>>(), c.Kernel.Get<IAgent<LogMessage>>())).InSingletonScope();
        Bind<ITargetParser>().To<Parser>().InSingletonScope();
        Bind<IRepositoryAgent<Component>>().To<ComponentRepository>().InSingletonScope();
    }
}
