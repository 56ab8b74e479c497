/*
 * Exception types for a failed aggregate update and for messages, ask messages and aggregate
 * commands that found no handler; the unhandled ones build their text from format strings in
 * Resources.
 */
using System;
using AgentModel.Properties;

namespace AgentModel
{
    /// <summary>
    /// exception for a failed update of an aggregate in a repository
    /// </summary>
    public class UpdateAggregateInRepositoryException : Exception
    {
        public UpdateAggregateInRepositoryException() { }

        public UpdateAggregateInRepositoryException(string message) : base(message) { }
    }
    
    /// <summary>
    /// unhandled message exception
    /// </summary>
    public class UnhandledMessageException : Exception
    {
        /// <summary>
        /// The message that had no handler, kept as an object so the catcher can inspect it.
        /// </summary>
        public object UnhandledMessage { get; }

        public UnhandledMessageException(string text, object message) : base(text) => UnhandledMessage = message;
    }
    
    /// <summary>
    /// unhandled command exception
    /// </summary>
    public class UnhandledCommandException : UnhandledMessageException
    {
        /// <summary>
        /// The resource text puts the message at {0} and the agent name at {1}, hence the argument
        /// order in string.Format.
        /// </summary>
        public UnhandledCommandException(string agentName, object message) :
            base(string.Format(Resources.UnhandledMessage, message, agentName), message) { }
    }
    
    /// <summary>
    /// unhandled ask message exception
    /// </summary>
    public class UnhandledAskMessageException : UnhandledMessageException
    {
        public UnhandledAskMessageException(string ownerAgentName, object message) :
            base(string.Format(Resources.UnhandledAskMessage, message, ownerAgentName), message) { }
    }
    
    /// <summary>
    /// unhandled aggregate command exception
    /// </summary>
    public class UnhandledAggregateCommandException : Exception
    {
        /// <summary>
        /// Its text carries only the command, and unlike the other unhandled exceptions it does not
        /// keep the command object.
        /// </summary>
        public UnhandledAggregateCommandException(object command) :
            base(string.Format(Resources.UnhandledAggregateCommand, command)) { }
    }
}
