// ReSharper disable once CheckNamespace

using AgentModel.Contract;

namespace AgentModel;

public interface IRepositoryAgent<TAggregate> : IReplyAgent
{
    /// <summary>
    /// Ask replies with a TAggregate for an untyped message.
    /// </summary>
    Task<TAggregate> Ask(object message);
}
