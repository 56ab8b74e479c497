/*
 * Base for untyped agents. The constructor starts an agent named after the derived runtime type
 * and routes every message through a MessageRegistrator. Handler errors go to errorHandler, and
 * log entries go to logAgent when one is given. Derived classes register handlers per message
 * type, and messages with no matching handler reach UnhandledMessage.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public abstract class BaseAgent : IAgent
    {
        protected IAgent Self { get; }

        private readonly MessageRegistrator _registrator;

        protected BaseAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null, TaskScheduler? taskScheduler = null, bool asParallel = false)
        {
            var agentName = Agent.NameFromType(this);

            _registrator = new MessageRegistrator(agentName);

            // asParallel selects StartAsParallel. Handlers may then run concurrently, and a
            // non-default taskScheduler makes this constructor throw ArgumentException.
            Self = asParallel
                    ? Agent.StartAsParallel(
                        agentName,
                        _registrator.Handle,
                        errorHandler.Send,
                        logAgent != null ? logAgent.Send : default,
                        taskScheduler
                    )
                    : Agent.Start(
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

        public virtual Task Send(object message)
            => Self.Send(message);

        public virtual StopWaiting Stop()
            => Self.Stop();

        protected void RegisterHandler<TMessage>(Func<TMessage, Task> handle)
            => _registrator.RegisterHandler(handle);

        protected void RegisterHandler<TMessage>(Action<TMessage> handle)
            => _registrator.RegisterHandler(handle);

        /// <summary>
        /// The default implementation throws the exception synchronously; override it to log or
        /// drop unknown messages instead.
        /// </summary>
        protected virtual Task UnhandledMessage(UnhandledMessageException exception)
            => throw exception;
    }
}
