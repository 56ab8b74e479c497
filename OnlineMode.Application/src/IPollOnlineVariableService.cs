/*
 * Polls variables within one session, using one OnlineVariable channel for each variable id.
 */
using EditorModule.Messages.OnlineMode;

namespace OnlineMode.Application;

public interface IPollOnlineVariableService
{
   public Task PollVariables(int sessionId, Dictionary<Guid, System.Threading.Channels.Channel<OnlineVariable>> variableChannels);
}
