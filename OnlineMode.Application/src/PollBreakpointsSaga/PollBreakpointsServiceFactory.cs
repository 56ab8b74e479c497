/*
 * Builds a fresh PollBreakpointsService for each poll. It reuses the error handler, log agent, bus
 * and return address it was given and takes a new CompletionHeader on every call. Each
 * orchestrator it creates completes that header when its saga succeeds or fails.
 */
using System;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using MessageBus;
using OnlineMode.Application.PollBreakpointsSaga;

namespace OnlineMode.Application.PollBreakpointsSaga
{
    public class PollBreakpointsServiceFactory : IPollBreakpointsServiceFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;

        public PollBreakpointsServiceFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, 
            IMessageBus messageBus, IReturnAddress returnAddress)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
        }

        /// <summary>
        /// A new instance is returned on each call, so saga state is never shared between polls.
        /// </summary>
        public IOrchestrator Create(CompletionHeader header)
            => new PollBreakpointsService(_errorHandler, _logAgent, _messageBus, _returnAddress, header);
    }
}
