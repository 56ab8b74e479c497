/*
 * Message carrying the return channel for a StepOverResult reply; the channel is set once in the
 * constructor.
 */
using MessageBus;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga
{
    public sealed class ConfigureForStepOver
    {
        public IMessageChannel<StepOverResult> ReturnChannel { get; }
        
        public ConfigureForStepOver(IMessageChannel<StepOverResult> returnChannel)
        {
            ReturnChannel = returnChannel;
        }
    }
}
