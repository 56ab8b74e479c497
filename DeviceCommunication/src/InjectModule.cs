/*
 * Defines the Ninject bindings for the device services, plus a constraint attribute that chooses
 * between agents bound to the same interface. Load tags each agent binding with an
 * InjectingAgentType, stored under the attribute's full type name. An injection point marked with
 * the attribute then matches only the binding whose tag equals the requested type.
 */
namespace DeviceCommunication;

using AgentModel.Contract;
using AgentModel.Implementations;
using Ninject;
using Ninject.Modules;
using Ninject.Planning.Bindings;
using Ninject.Syntax;
using PlcCommunicationLibrary.Public;

public class InjectAgentAttribute : ConstraintAttribute
{
    private InjectingAgentType _type;

    public InjectAgentAttribute(InjectingAgentType agentType)
    {
        _type = agentType;
    }

    /// <summary>
    /// The key is GetType().FullName, which must equal the typeof(InjectAgentAttribute).FullName
    /// used in Load. A subclass would look up its own name and match nothing.
    /// </summary>
    public override bool Matches(IBindingMetadata metadata) =>
        metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == _type;
}

internal class InjectModule : NinjectModule
{
    public override void Load()
    {
        var injectAgentAttributeFullName = typeof(InjectAgentAttribute).FullName;

        Bind<IPollDeviceService>().To<PollDeviceService>().InSingletonScope();
        Bind<SshCommunication>().ToSelf().InSingletonScope();
        Bind<IRpcJsonCommunication>().To<RpcJsonCommunication>().InSingletonScope();
        Bind<IWriteProjectToDeviceService>().To<WriteProjectToDeviceService>().InSingletonScope();
        Bind<IPLCCommunicationLibrary>().To<PLCCommunicationLibrary>().InSingletonScope();

        Bind<IDelayService>().To<DelayService>().InSingletonScope();

        // A single ProcessDispatcher instance serves both IAgent and IReplyAgent, because both
        // interfaces share this singleton binding.
        Bind<IAgent, IReplyAgent>()
            .To<ProcessDispatcher>()
            .InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, InjectingAgentType.ProcessDispatcher);

        Bind<IOpenOnlineSessionService>()
            .To<OpenOnlineSessionService>()
            .InSingletonScope();

        // The two ICancellationAgent bindings create two separate singletons. An unconstrained
        // request for ICancellationAgent would find both, and Ninject would throw for the
        // ambiguity.
        Bind<ICancellationAgent>()
            .To<CancellationAgent>()
            .InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, InjectingAgentType.PoolProcess);

        Bind<ICancellationAgent>()
            .To<CancellationAgent>()
            .InSingletonScope()
            .WithMetadata(injectAgentAttributeFullName, InjectingAgentType.WriteProcess);
    }
}
