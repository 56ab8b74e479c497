/*
 * Readonly pair of a completion header and a reply channel, so the code answering a
 * write-all-prepared-values request can send its WriteAllPreparedValuesResult back to the
 * requester.
 */
using AgentModel.Messages;
using MessageBus;
using OnlineMode.Messages.CommandResults;
namespace OnlineMode.Application
{
    /// <summary>
    /// The dependency required to send a response back to the agent
    /// that requested writing all suspended variabes.
    /// </summary>
    public readonly struct WritePreparedValuesContext
    {
        /// <summary>
        /// Both values are stored as given; a default instance of the struct holds null for each.
        /// </summary>
        public WritePreparedValuesContext(CompletionHeader header,
            IMessageChannel<WriteAllPreparedValuesResult> returnChannel)
        {
            Header = header;
            ReturnChannel = returnChannel;
        }
        /// <summary>
        /// The operation's header.
        /// </summary>
        public CompletionHeader Header
        {
            get;
        }
        /// <summary>
        /// The return end of the channel to send the response back to the agent
        /// that requested writing all suspended variables.
        /// </summary>
        public IMessageChannel<WriteAllPreparedValuesResult> ReturnChannel
        {
            get;
        }
    }
}
