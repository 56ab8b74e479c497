/*
 * Creates the rename saga for each request from dependencies injected once, pairing them with that
 * request's ChangeFileNameContext.
 */
using MessageBus;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;

namespace Application
{
    internal class ChangeFileNameByComponentNameServiceFactory : IChangeFileNameByComponentNameServiceFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;

        public ChangeFileNameByComponentNameServiceFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IReturnAddress returnAddress)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
        }
        
        /// <summary>
        /// Returns a fresh orchestrator per call because each one holds its own context. Create
        /// does not start it, so the caller must call Start.
        /// </summary>
        public IOrchestrator Create(ChangeFileNameContext context)
        {
            return new ChangeFileNameByComponentNameService(
                _errorHandler, 
                _logAgent, 
                _messageBus, 
                _returnAddress, 
                context);
        }
    }
}
