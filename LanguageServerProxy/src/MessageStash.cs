/*
 * Keeps messages that arrive before the agent can handle them, in arrival order. UnstashAllTo
 * sends every kept message to the agent, oldest first, and empties the stash.
 */
using AgentModel.Contract;

namespace LanguageServerProxy;

internal sealed class MessageStash<T>
{
    private readonly Queue<T> _messages = new();

    internal void Stash(T message) => _messages.Enqueue(message);

    internal async Task UnstashAllTo(IAgent<T> agent)
    {
        while (_messages.TryDequeue(out var message))
            await agent.Send(message);
    }
}
