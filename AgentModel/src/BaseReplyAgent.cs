/*
 * Base for untyped reply agents. The constructor starts a ReplyAgent whose one-way path and ask
 * path both go through one MessageRegistrator. Derived classes register plain handlers for Send
 * and ask handlers whose results come back from Ask. It always uses the one-at-a-time Start
 * overload, and the Register methods pass the registrator's IDisposable back to the caller.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public abstract class BaseReplyAgent : IReplyAgent
    {
        protected IReplyAgent Self { get; }

        private readonly MessageRegistrator _registrator;

        protected BaseReplyAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null, TaskScheduler? taskScheduler = null)
        {
            var agentName = Agent.NameFromType(this);

            _registrator = new MessageRegistrator(agentName);

            // Passing both Handle and HandleAsk selects the IReplyAgent overload of Agent.Start.
            Self = Agent.Start(
                agentName,
                _registrator.Handle,
                _registrator.HandleAsk,
                errorHandler.Send,
                logAgent != null ? logAgent.Send : default,
                taskScheduler
            );

            _registrator.RegisterUnhandledMessageHandler(UnhandledMessage);
        }

        public string Name
            => Self.Name;

        public Task Send(object message)
            => Self.Send(message);

        public virtual StopWaiting Stop()
            => Self.Stop();

        public Task<TResult> Ask<TResult>(object message)
            => Self.Ask<TResult>(message);

        protected IDisposable RegisterHandler<TMessage>(Func<TMessage, Task> handle)
            => _registrator.RegisterHandler(handle);

        protected IDisposable RegisterHandler<TMessage>(Action<TMessage> handle)
            => _registrator.RegisterHandler(handle);

        /// <summary>
        /// The two overloads let an ask handler return its result either directly or as a
        /// Task&lt;TResult&gt;.
        /// </summary>
        protected IDisposable RegisterAskHandler<TMessage, TResult>(Func<TMessage, TResult> handle)
            => _registrator.RegisterAskHandler(handle);

        protected IDisposable RegisterAskHandler<TMessage, TResult>(Func<TMessage, Task<TResult>> handle)
            => _registrator.RegisterAskHandler(handle);

        /// <summary>
        /// The default implementation throws the exception synchronously; override it to handle
        /// unknown messages another way.
        /// </summary>
        protected virtual Task UnhandledMessage(UnhandledMessageException exception)
            => throw exception;
    }
}
