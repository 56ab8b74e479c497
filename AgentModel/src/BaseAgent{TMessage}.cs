/*
 * Typed form of the same base. The agent accepts only TMessage, and handlers are registered for
 * TMessage or its subtypes through a MessageRegistrator<TMessage>. Construction starts the agent
 * at once, named after the derived runtime type. Errors go to errorHandler, log entries go to
 * logAgent when it is given, and the UnhandledMessage hook is registered last.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public abstract class BaseAgent<TMessage> : IAgent<TMessage>
    {
        protected IAgent<TMessage> Self { get; }

        private readonly MessageRegistrator<TMessage> _registrator;

        protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null, TaskScheduler? taskScheduler = null, bool asParallel = false)
        {
            var agentName = Agent.NameFromType(this);

            _registrator = new MessageRegistrator<TMessage>(agentName);

            // Chooses one-at-a-time or parallel processing by asParallel; with asParallel, a
            // non-default taskScheduler throws ArgumentException.
            Self = asParallel
                    ? Agent.StartAsParallel<TMessage>(
                        agentName,
                        _registrator.Handle,
                        errorHandler.Send,
                        logAgent != null ? logAgent.Send : default,
                        taskScheduler
                    )
                    : Agent.Start<TMessage>(
                        agentName,
                        _registrator.Handle,
                        errorHandler.Send,
                        logAgent != null ? logAgent.Send : default,
                        taskScheduler
                    );

            _registrator.RegisterUnhandledMessageHandler(UnhandledMessage);
        }

        public string Name
            => Self.Name;

        public virtual Task Send(TMessage message)
            => Self.Send(message);

        public virtual StopWaiting Stop()
            => Self.Stop();

        /// <summary>
        /// The TMsg : TMessage constraint keeps every registration within the agent's message type.
        /// </summary>
        protected void RegisterHandler<TMsg>(Func<TMsg, Task> handle)
            where TMsg : TMessage
            => _registrator.RegisterHandler(handle);

        protected void RegisterHandler<TMsg>(Action<TMsg> handle)
            where TMsg : TMessage
            => _registrator.RegisterHandler(handle);

        /// <summary>
        /// The default implementation throws the exception synchronously; derived classes override
        /// it to handle unknown messages differently.
        /// </summary>
        protected virtual Task UnhandledMessage(UnhandledMessageException exception)
            => throw exception;
    }
}
