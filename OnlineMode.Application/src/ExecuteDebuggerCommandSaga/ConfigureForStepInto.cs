/*
 * Message carrying the return channel for a StepIntoResult reply; the channel is set once in the
 * constructor.
 */
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga
{
    public sealed class ConfigureForStepInto
    {
        public IMessageChannel<StepIntoResult> ReturnChannel { get; }
        
        public ConfigureForStepInto(IMessageChannel<StepIntoResult> returnChannel)
        {
            ReturnChannel = returnChannel;
        }
    }
}
