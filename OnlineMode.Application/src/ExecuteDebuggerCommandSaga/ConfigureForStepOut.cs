/*
 * Message carrying the return channel for a StepOutResult reply; the channel is set once in the
 * constructor.
 */
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga
{
    public sealed class ConfigureForStepOut
    {
        public IMessageChannel<StepOutResult> ReturnChannel { get; }
        
        public ConfigureForStepOut(IMessageChannel<StepOutResult> returnChannel)
        {
            ReturnChannel = returnChannel;
        }
    }
}
