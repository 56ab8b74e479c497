/*
 * The mailbox contracts: an agent takes messages one at a time (Send), a reply agent also answers
 * questions (Ask), a sync agent takes messages without waiting (Post). Stop ends the mailbox and
 * hands back a StopWaiting to wait for the last message to be processed.
 */
namespace AgentModel.Contract;

public interface IAgent
{
    string Name { get; }

    Task Send(object message);

    StopWaiting Stop();
}

public interface IAgent<in TMessage>
{
    string Name { get; }

    Task Send(TMessage message);

    StopWaiting Stop();
}

public interface IReplyAgent : IAgent
{
    Task<TResult> Ask<TResult>(object message);
}

public interface IReplyAgent<TMessage> : IAgent<TMessage>
{
    Task<TResult> Ask<TResult>(TMessage message);
}

public interface ISyncAgent
{
    string Name { get; }

    void Post(object message);

    StopWaiting Stop();
}

public interface ISyncAgent<in TMessage>
{
    string Name { get; }

    void Post(TMessage message);

    StopWaiting Stop();
}
