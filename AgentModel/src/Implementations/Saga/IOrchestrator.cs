// ReSharper disable once CheckNamespace

namespace AgentModel.Implementations.Saga;

/// <summary>
/// Orchestrator contract offering one-way Send, typed Ask and an explicit Start.
/// </summary>
public interface IOrchestrator
{
    Task Send(object message);
    
    Task<TResult> Ask<TResult>(object message);

    Task Start();
}
