/*
 * Lets callers register message handlers on a given registrator. All sending, naming and stopping
 * goes to the agent supplied with it. Handlers are only recorded here; running them is left to
 * that agent.
 */
using System;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Messages;

namespace AgentModel.Implementations
{
    internal class SequentiallyMessageDispatcher : ISequentiallyMessageDispatcher
    {
        private readonly MessageRegistrator _messageRegistrator;
        private readonly IAgent _self;

        internal SequentiallyMessageDispatcher(IAgent self, MessageRegistrator messageRegistrator)
        {
            _messageRegistrator = messageRegistrator;
            _self = self;
        }

        public void RegisterHandler<TMessage>(Func<TMessage, Task> handle)
        {
            _messageRegistrator.RegisterHandler(handle);
        }

        public void RegisterHandler<TMessage>(Action<TMessage> handle)
        {
            _messageRegistrator.RegisterHandler(handle);
        }

        public string Name => _self.Name;
        public Task Send(object message) => _self.Send(message);
        public StopWaiting Stop() => _self.Stop();
    }
}
