/*
 * Base for typed reply agents. TMessage restricts what Send and Ask accept, while dispatch still
 * runs through an untyped MessageRegistrator via the private Handle and HandleAsk wrappers. The
 * registration methods limit message types to subtypes of TMessage and return nothing.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public abstract class BaseReplyAgent<TMessage> : IReplyAgent<TMessage>
    {
        protected IReplyAgent<TMessage> Self { get; }

        private readonly MessageRegistrator _registrator;

        protected BaseReplyAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null, TaskScheduler? taskScheduler = null)
        {
            var agentName = Agent.NameFromType(this);

            // Handle and HandleAsk are passed as method groups, and each reads _registrator only
            // when a message is processed, not when the agent is created.
            Self = Agent.Start<TMessage>(
                agentName,
                Handle,
                HandleAsk,
                errorHandler.Send,
                logAgent != null ? logAgent.Send : default,
                taskScheduler
            );

            _registrator = new MessageRegistrator(agentName);
            _registrator.RegisterUnhandledMessageHandler(UnhandledMessage);
        }

        public string Name
            => Self.Name;

        public Task Send(TMessage message)
            => Self.Send(message);

        public virtual StopWaiting Stop()
            => Self.Stop();

        public Task<TResult> Ask<TResult>(TMessage message)
            => Self.Ask<TResult>(message);

        /// <summary>
        /// Widens TMessage to the object that the untyped registrator takes.
        /// </summary>
        private Task Handle(TMessage message)
            => _registrator.Handle(message);

        /// <summary>
        /// Matches the Func&lt;TMessage, Task&lt;object&gt;&gt; that Agent.Start expects for
        /// handleAsk.
        /// </summary>
        private Task<object> HandleAsk(TMessage msg)
            => _registrator.HandleAsk(msg);

        protected void RegisterHandler<TMsg>(Func<TMsg, Task> handle)
            where TMsg : TMessage
            => _registrator.RegisterHandler(handle);

        protected void RegisterHandler<TMsg>(Action<TMsg> handle)
            where TMsg : TMessage
            => _registrator.RegisterHandler(handle);

        /// <summary>
        /// The registrator's return value is dropped here, so these overloads return void.
        /// </summary>
        protected void RegisterAskHandler<TMsg, TResult>(Func<TMsg, TResult> handle)
            where TMsg : TMessage
            => _registrator.RegisterAskHandler(handle);

        protected void RegisterAskHandler<TMsg, TResult>(Func<TMsg, Task<TResult>> handle)
            where TMsg : TMessage
            => _registrator.RegisterAskHandler(handle);

        protected virtual Task UnhandledMessage(UnhandledMessageException exception)
            => throw exception;
    }
}
