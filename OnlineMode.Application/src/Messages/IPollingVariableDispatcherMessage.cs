/*
 * Marker interface of the messages a polling variable dispatcher accepts (StartPoll, StopPoll,
 * RegisterChannels, PausePolling, ContinuePoll); the dispatcher agent is typed by it.
 */
namespace OnlineMode.Application.Messages;

public interface IPollingVariableDispatcherMessage
{
}
