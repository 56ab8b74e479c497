/*
 * Contract exposing a numeric Deadline together with an OnExpired callback.
 */
namespace AgentModel.Implementations;

public interface ITimeToLive
{
    long Deadline { get; }

    Func<Task> OnExpired { get; }
}
