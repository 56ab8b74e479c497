/*
 * Collects messages that arrive split into sequences, keyed by the header's MessageSequenceId, and
 * hands each finished sequence to a callback as one batch. One factory uses a message count from
 * the header and the other a flag on the last message. Each factory keeps its own dictionary of
 * open sequences, captured by the local handle function that the wrapped agent runs. The
 * dictionary lives as long as that agent. Send, Name and Stop pass straight through to the agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Messages;

namespace AgentModel.Implementations
{
    public class MessageSuquenceAggregator : IAgent
    {
        /// <summary>
        /// Every IAgent member is forwarded to this agent, which runs the handle function built by
        /// one of the factories.
        /// </summary>
        private readonly IAgent _self;

        private MessageSuquenceAggregator(string name, Func<object, Task> handle, IAgent<Exception> errorHandler,
            IAgent<LogMessage>? logAgent = null)
        {
            // Errors go to the error handler's Send and log messages to the optional log agent's
            // Send.
            _self = Agent.Start(name, handle, errorHandler.Send, logAgent != null ? logAgent.Send : null);
        }

        /// <summary>
        /// Starts a new instance where the <see cref="HeaderWithEndIndicator"/> is used to aggregate the Messages
        /// </summary>
        public static IAgent StartWhereMessageWithEndIndicator<TMessage>(string name,
            Func<IEnumerable<TMessage>, Task> handleAggregationResult, IAgent<Exception> errorHandler,
            IAgent<LogMessage>? logAgent = null)
            where TMessage : Message<HeaderWithEndIndicator>
        {
            // Each open sequence is stored with the number of its last message, which stays -1
            // until that message arrives, and with the messages received so far.
            var messageSuquences = new Dictionary<Guid, (int lastMessageNumber, List<TMessage> messages)>();
            async Task handle(object msg)
            {
                // The cast means anything other than a TMessage sent to the agent throws here
                // instead of being aggregated.
                await HandleMessageWithEndIndicator<TMessage>((TMessage)msg, messageSuquences, handleAggregationResult);
            }

            return new MessageSuquenceAggregator(name, handle, errorHandler, logAgent);
        }

        /// <summary>
        /// Starts a new instance where the <see cref="HeaderWithLengthIndicator"/> is used to aggregate the Messages
        /// </summary>
        public static IAgent StartWhereMessageWithLengthIndicator<TMessage>(string name,
            Func<IEnumerable<TMessage>, Task> handleAggregationResult, IAgent<Exception> errorHandler,
            IAgent<LogMessage>? logAgent = null)
            where TMessage : Message<HeaderWithLengthIndicator>
        {
            var messageSuquences = new Dictionary<Guid, List<TMessage>>();
            async Task handle(object msg)
            {
                await HandleMessageWithLengthIndicator<TMessage>((TMessage)msg, messageSuquences, handleAggregationResult);
            }

            return new MessageSuquenceAggregator(name, handle, errorHandler, logAgent);
        }

        private static async Task HandleMessageWithLengthIndicator<TMessage>(TMessage msg,
            Dictionary<Guid, List<TMessage>> messageSuquences, Func<IEnumerable<TMessage>, Task> handleAggregationResult)
            where TMessage : Message<HeaderWithLengthIndicator>
        {
            // A new list is created for the first message of a sequence and stored back under the
            // sequence id on the next line.
            var suquence = messageSuquences.GetValueOrDefault(msg.Header.MessageSequenceId, new List<TMessage>());
            suquence.Add(msg);
            messageSuquences[msg.Header.MessageSequenceId] = suquence;
            // The batch closes once the number of stored messages equals the header's
            // MessageCount. Duplicates count toward this total.
            if (suquence.Count == msg.Header.MessageCount)
            {
                // Messages are sorted by MessageNumber only when every message has one; otherwise
                // they stay in arrival order.
                IEnumerable<TMessage> asOrdered = suquence.All(item => item.Header.MessageNumber.HasValue)
                    ? suquence.OrderBy(item => item.Header.MessageNumber).Cast<TMessage>()
                    : suquence;
                await handleAggregationResult(asOrdered);
                // The entry is removed only after the callback finishes, so it is not removed if
                // the callback throws.
                messageSuquences.Remove(msg.Header.MessageSequenceId);
            }
        }

        private static async Task HandleMessageWithEndIndicator<TMessage>(TMessage msg,
            Dictionary<Guid, (int lastMessageNumber, List<TMessage> messages)> messageSuquences,
            Func<IEnumerable<TMessage>, Task> handleAggregationResult)
            where TMessage : Message<HeaderWithEndIndicator>
        {
            // While no last message has been seen, lastMessageNumber is -1, which no count can
            // equal.
            var suquence =
                messageSuquences.GetValueOrDefault(msg.Header.MessageSequenceId, (lastMessageNumber: -1, messages: new List<TMessage>()));
            var lastMessageNumber = suquence.lastMessageNumber;
            var msgs = suquence.messages;
            if (msg.Header.IsLastMessage)
            {
                lastMessageNumber = msg.Header.MessageNumber;
            }

            msgs.Add(msg);
            // The tuple is a value, so the updated last number has to be written back. The list
            // itself is shared.
            messageSuquences[msg.Header.MessageSequenceId] = (lastMessageNumber, msgs);
            // Example: messages 3 (last), 1, 2 arrive. After 3 the last number is 3 and the count
            // is 1. After 2 the count is 3, so the sorted 1, 2, 3 batch is handed over. This
            // relies on numbering that starts at 1 with no gaps.
            if (msgs.Count == lastMessageNumber)
            {
                await handleAggregationResult(msgs.OrderBy(item => item.Header.MessageNumber));
                messageSuquences.Remove(msg.Header.MessageSequenceId);
            }
        }

        public string Name => _self.Name;

        public Task Send(object message)
        {
            return _self.Send(message);
        }

        public StopWaiting Stop()
        {
            return _self.Stop();
        }
    }
}
