/*
 * RunnerMessage bundles a message with its handler and completion header, and
 * MessageWithCompletion wraps it together with an optional function that extracts correlation ids.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace AgentModel.Messages
{
    /// <summary>
    /// open structure for communication between agents with interception and confirmation of handling
    /// </summary>
    public readonly struct RunnerMessage
    {
        /// <summary>
        /// The fields are internal, so only this assembly can read the message or call its handler.
        /// </summary>
        internal readonly object OriginalMessage;
        internal readonly Func<object, Task> Handler;
        internal readonly CompletionHeader Header;
        
        internal RunnerMessage(CompletionHeader header, object originalMessage, Func<object, Task> handler)
        {
            OriginalMessage = originalMessage; 
            Handler = handler;
            Header = header;
        }
    }
    
    public sealed class MessageWithCompletion : Message<CompletionHeader>
    {
        public RunnerMessage RunnerMessage { get; }

        internal Func<object, ImmutableArray<Guid>>
            GetCorrelationIds { get; }

        public MessageWithCompletion(CompletionHeader header, RunnerMessage message,
            Func<object, ImmutableArray<Guid>> getCorrelationIds = null, int timeToLive = -1) : base(header, timeToLive)
        {
            RunnerMessage = message;
            // May be null, since the parameter defaults to null.
            GetCorrelationIds = getCorrelationIds;
        }
    }
}
