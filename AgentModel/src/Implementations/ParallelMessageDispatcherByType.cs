/*
 * Runs registered handlers in parallel. Send goes to a front agent whose HandleMessage looks up
 * the handler for the message's type through the registrator. The message is wrapped with a fresh
 * CompletionHeader and the optional correlation ids function, then passed to the Aggregator. The
 * Aggregator feeds a parallel agent that runs Run. Messages without a handler go to the error
 * handler as an UnhandledCommandException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Messages;

namespace AgentModel.Implementations
{
    internal class ParallelMessageDispatcherByType : IParallelMessageDispatcherByType
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly Aggregator _aggregator;
        private readonly IAgent _self;
        private readonly MessageRegistrator _registrator;
        /// <summary>
        /// Only message types registered with a correlation id function appear here.
        /// </summary>
        private readonly Dictionary<Type, Func<object, ImmutableArray<Guid>>> _getCorrelationIds;

        internal ParallelMessageDispatcherByType(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
            MessageRegistrator? registrator = null, IAgent? self = null)
        {
            _errorHandler = errorHandler;
            var dispatcher = Agent.StartAsParallel<RunnerMessage>(Agent.NameFromType<ParallelMessageDispatcherByType>(), Run, errorHandler.Send, logAgent.Send, null, true);
            _aggregator = new Aggregator(dispatcher, errorHandler, logAgent, -1);
            var name = Agent.NameFromType(this);
            _registrator = registrator ?? new MessageRegistrator(name);
            _getCorrelationIds = new Dictionary<Type, Func<object, ImmutableArray<Guid>>>();
            _self = self ?? Agent.Start(name, HandleMessage, errorHandler.Send, logAgent.Send);
        }

        public void RegisterHandler<TMessage>(Func<TMessage, Task> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null)
        {
            _registrator.RegisterHandler(handle);
            if (getCorrelationIds != null)
            {
                // Dictionary.Add throws if correlation ids are registered twice for the same
                // message type.
                _getCorrelationIds.Add(typeof(TMessage), o => getCorrelationIds((TMessage)o));
            }
        }

        public void RegisterHandler<TMessage>(Action<TMessage> handle, Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null)
        {
            _registrator.RegisterHandler(handle);
            if (getCorrelationIds != null)
            {
                _getCorrelationIds.Add(typeof(TMessage), o => getCorrelationIds((TMessage)o));
            }
        }

        private Task HandleMessage(object message)
        {
            (Type? type, Func<object, Task>? handle) = _registrator.FindHandler(message);
            // Both values are null when no registered handler matches the message.
            if ((type, handle) == default)
            {
                return _errorHandler.Send(new UnhandledCommandException(Name, message));
            }

            var header = new CompletionHeader();
            return _aggregator.Send(new MessageWithCompletion(header, new RunnerMessage(header, message, handle),
                _getCorrelationIds.GetValueOrDefault(type)));
        }

        private static async Task Run(RunnerMessage msg)
        {
            try
            {
                await msg.Handler(msg.OriginalMessage);
            }
            finally
            {
                // The header is marked complete in the finally block, so it is completed even when
                // the handler throws.
                msg.Header.Complete();
            }
        }

        public string Name => _self.Name;
        public Task Send(object message) => _self.Send(message);

        /// <summary>
        /// The front agent is stopped and awaited first so that nothing new reaches the aggregator
        /// while it stops.
        /// </summary>
        public StopWaiting Stop()
        {
            async Task fx()
            {
                await _self.Stop().CompletionTask;
                await _aggregator.Stop().CompletionTask;
            }

            return new StopWaiting(fx());
        }
    }
}
