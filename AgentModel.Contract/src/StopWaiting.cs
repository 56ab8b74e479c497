/*
 * What Stop hands back: the task that completes when the agent has processed its last message.
 */
namespace AgentModel.Contract;

public sealed class StopWaiting(Task completionTask)
{
    public Task CompletionTask { get; } = completionTask;
}

/// <summary>Thrown to a sender whose message reaches an agent that was stopped.</summary>
public class AgentWasStoppedException(string message) : Exception(message);
