/*
 * Static factories that start the framework's event store, dispatchers and domain handlers, each
 * taking an error-handling agent and a logging agent. Most simply construct the implementation,
 * while the sequential dispatcher is assembled here from a message registrator and a started
 * agent.
 */
using AgentModel.Contract;

namespace AgentModel.Implementations
{
    /// <summary>
    /// Has only static members; every factory uses new, so each call creates another instance.
    /// </summary>
    public sealed class Agents
    {
        /// <summary>
        /// initializes the event store, including an event store agent
        /// </summary>
        /// <param name="errorHandler">agent for handling of exceptions or errors</param>
        /// <param name="logAgent">agent for logging</param>
        /// <param name="snapshotCapacity">max number of snapshots, set -1 for unlimited number</param>
        public static IEventStore StartEventStore(IAgent<System.Exception>errorHandler, IAgent<LogMessage>logAgent, int snapshotCapacity = -1) 
            => new EventStore(errorHandler, logAgent, snapshotCapacity);

        /// <summary>
        /// starts a message dispatcher, sending messages sequentially
        /// * all messages are handled in another task
        /// </summary>
        /// <param name="errorHandler">agent for handling of exceptions or errors</param>
        /// <param name="logAgent">agent for logging</param>
        public static ISequentiallyMessageDispatcher StartSequentiallyMessageDispatcher(IAgent<System.Exception> errorHandler, IAgent<LogMessage> logAgent)
        {
            // The name is taken from the dispatcher type, so every sequential dispatcher started
            // here gets the same name.
            var name = Agent.NameFromType<SequentiallyMessageDispatcher>();
            // The registrator is created first because its Handle method becomes the agent's
            // message handler, and both use the same name.
            var messageRegistrator = new MessageRegistrator(name);
            // The dispatcher receives both the started agent and the registrator, so registrations
            // and the agent's handling go through the same registrator object; errors and log
            // entries go to the given agents through their Send methods.
            return new SequentiallyMessageDispatcher(
                Agent.Start(name, messageRegistrator.Handle, errorHandler.Send, logAgent.Send), messageRegistrator);
        }
        
        /// <summary>
        /// starts a message dispatcher, sending messages parallel by type
        /// * each individual message is handled in another task
        /// </summary>
        /// <param name="errorHandler">agent for handling of exceptions or errors</param>
        /// <param name="logAgent">agent for logging</param>
        public static IParallelMessageDispatcherByType StartParallelMessageDispatcherByType(IAgent<System.Exception> errorHandler, IAgent<LogMessage> logAgent)
            => new ParallelMessageDispatcherByType(errorHandler, logAgent);

        /// <summary>
        /// starts a message dispatcher with delivery confirmation
        /// * data messages are for each execution type handled sequentially
        /// * txn messages are handled non-blocking
        /// </summary>
        /// <param name="errorHandler">agent for handling of exceptions or errors</param>
        /// <param name="logAgent">agent for logging</param>
        /// <param name="messageLifeTime">max time in ms for handing out a confirmed message since storing in dispatcher</param>
        /// <param name="taskScheduler">task scheduler to be used for message handling in txn messages</param>
        public static IMessageDispatcherWithConfirmation StartMessageDispatcherWithConfirmation(
            IAgent<System.Exception> errorHandler, IAgent<LogMessage> logAgent, int messageLifeTime = 7000, System.Threading.Tasks.TaskScheduler taskScheduler = null) 
            => new MessageDispatcherWithConfirmation(errorHandler, logAgent, messageLifeTime, taskScheduler);
        
        /// <summary>
        /// starts a domain handlers, receiving domain messages via broadcast
        /// </summary>
        /// <param name="errorHandler">agent for handling of exceptions or errors</param>
        /// <param name="logAgent">agent for logging</param>
        public static IDomainHandlers StartDomainHandlers(IAgent<System.Exception> errorHandler, IAgent<LogMessage> logAgent)
            => new DomainHandlers(errorHandler, logAgent);
    }
}
