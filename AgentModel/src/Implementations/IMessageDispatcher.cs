/*
 * Three dispatcher contracts built on IAgent: one for CompletionHeader messages that can also
 * forward bare work items, one registering handlers per message type with an optional correlation
 * id selector, and one registering handlers without correlation ids. Every handler comes as an
 * async delegate or a synchronous action.
 */
using AgentModel.Contract;
using AgentModel.Messages;
using System.Collections.Immutable;

namespace AgentModel.Implementations;

public interface IMessageDispatcherWithConfirmation : IAgent<Message<CompletionHeader>>
{
    void RegisterHandler<TMessage>(Func<TMessage, Task> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null)
        where TMessage : Message<CompletionHeader>;

    void RegisterHandler<TMessage>(Action<TMessage> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null)
        where TMessage : Message<CompletionHeader>;

    /// <summary>
    /// A default correlationIds argument is an uninitialized ImmutableArray, and timeToLive
    /// defaults to -1.
    /// </summary>
    Task Forward(Func<CompletionHeader, Task> handle, ImmutableArray<Guid> correlationIds = default, int timeToLive = -1);

    Task Forward(Func<Task> handle, ImmutableArray<Guid> correlationIds = default, int timeToLive = -1);
}

public interface IParallelMessageDispatcherByType : IAgent
{
    void RegisterHandler<TMessage>(Func<TMessage, Task> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null);

    void RegisterHandler<TMessage>(Action<TMessage> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null);
}

public interface ISequentiallyMessageDispatcher : IAgent
{
    void RegisterHandler<TMessage>(Func<TMessage, Task> handle);

    void RegisterHandler<TMessage>(Action<TMessage> handle);
}
