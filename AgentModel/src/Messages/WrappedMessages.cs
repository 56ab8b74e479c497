/*
 * Defines message headers and a generic wrapper that pairs a header with a time to live.
 * CompletionHeader lets a sender await handling: the receiver calls Complete, which finishes the
 * task of its TaskCompletionSource. The other headers carry a correlation id, or place a message
 * in a sequence either by an end flag or by a total count.
 */
using System;
using System.Threading.Tasks;

namespace AgentModel.Messages
{
    /// <summary>
    /// header to await, until a message has been handled 
    /// </summary>
    public class CompletionHeader
    {
        /// <summary>
        /// A header built with the internal constructor can share this source with another header,
        /// so completing either one finishes the same task; Complete uses TrySetResult, so calls
        /// after the first are ignored.
        /// </summary>
        internal TaskCompletionSource CompletionSource { get; }

        /// <summary>
        /// create a new header with a new completion source
        /// </summary>
        public CompletionHeader() => CompletionSource = new TaskCompletionSource();

        /// <summary>
        /// used, when a message has to be wrapped for sending it further
        /// e.g. sending a message not just to a direct receiver but also another for logging
        /// </summary>
        /// <param name="completionSource"></param>
        internal CompletionHeader(TaskCompletionSource completionSource) => CompletionSource = completionSource;

        /// <summary>
        /// signal, that a new message is handled and awaiter could move to there next task
        /// </summary>
        public void Complete() => CompletionSource.TrySetResult();
    }
    
    /// <summary>
    /// header with information for correlating a message
    /// </summary>
    public sealed class HeaderWithCorrelationId<TId>
    {
        public TId CorrelationId { get; }

        public HeaderWithCorrelationId(TId id) => CorrelationId = id;
    }

    /// <summary>
    /// header for allowing sequences of messages
    /// </summary>
    public sealed class HeaderWithEndIndicator
    {
        public Guid MessageSequenceId { get; }
        public int MessageNumber { get; }
        /// <summary>
        /// Set on the final message; this header carries no total count, unlike
        /// HeaderWithLengthIndicator.
        /// </summary>
        public bool IsLastMessage { get; }
        
        public HeaderWithEndIndicator(Guid messageSequenceId, int messageNumber, bool isLastMessage)
        {
            MessageSequenceId = messageSequenceId;
            MessageNumber = messageNumber;
            IsLastMessage = isLastMessage;
        }
    }
    
    /// <summary>
    /// header for allowing sequences of messages
    /// </summary>
    public sealed class HeaderWithLengthIndicator
    {
        public Guid MessageSequenceId { get; }
        /// <summary>
        /// Optional and null by default, unlike MessageCount, which is always given.
        /// </summary>
        public int? MessageNumber { get; }
        public int MessageCount { get; }
        
        public HeaderWithLengthIndicator(Guid messageSequenceId, int messageCount, int? messageNumber = null)
        {
            MessageSequenceId = messageSequenceId;
            MessageNumber = messageNumber;
            MessageCount = messageCount;
        }
    }
    
    /// <summary>
    /// wrapper for sending of a message
    /// </summary>
    public class Message<THeader>
    {
        /// <summary>
        /// the wrapped header
        /// </summary>
        public THeader Header { get; }

        /// <summary>
        /// time in ms, when the message is invalid
        /// </summary>
        public int TimeToLive { get; }
        
        /// <summary>
        /// wrapper for sending of a message
        /// </summary>
        /// <param name="header">the wrapped header</param>
        /// <param name="timeToLive">time in ms, when the message is invalid</param>
        public Message(THeader header, int timeToLive = -1)
        {
            // TimeToLive is -1 when the caller gives none; this class only stores it and does not
            // check it.
            Header = header;
            TimeToLive = timeToLive;
        }
    }
}
