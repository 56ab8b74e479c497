/*
 * Message carrying the return channel on which a ContinueExecutingResult is sent back; the channel
 * is set once in the constructor.
 */
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga
{
    public sealed class ConfigureForContinueExecuting
    {
        public IMessageChannel<ContinueExecutingResult> ReturnChannel { get; }
        
        public ConfigureForContinueExecuting(IMessageChannel<ContinueExecutingResult> returnChannel)
        {
            ReturnChannel = returnChannel;
        }
    }
}
