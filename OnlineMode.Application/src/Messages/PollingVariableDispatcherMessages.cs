/*
 * Messages accepted by a polling variable dispatcher, all sharing the
 * IPollingVariableDispatcherMessage marker interface. StartPoll and ContinuePoll carry a session
 * id, and ContinuePoll also carries a generation number. StopPoll and PausePolling each carry a
 * callback for when polling has stopped or paused. RegisterChannels hands over component UIds
 * together with channels of online variables.
 */
using System;
using System.Threading.Tasks;
using EditorModule.Messages.OnlineMode;
using FunctionalProgramming;
using UniformResourceName;
using System.Threading.Channels;

namespace OnlineMode.Application.Messages
{
    public sealed class StartPoll : IPollingVariableDispatcherMessage
    {
        public int SessionId { get; }

        public StartPoll(int sessionId) => SessionId = sessionId;
    }

    public sealed class StopPoll : IPollingVariableDispatcherMessage
    {
        public Func<Task> OnPollStopped { get; }

        public StopPoll(Func<Task> onPollStopped) => OnPollStopped = onPollStopped;
    }

    public sealed class RegisterChannels : IPollingVariableDispatcherMessage
    {
        public FList<Guid> ComponentUids { get; }
        
        public FList<Channel<OnlineVariable>> Channels { get; }

        /// <summary>
        /// The two lists are kept exactly as passed, as separate lists rather than pairs.
        /// </summary>
        public RegisterChannels(FList<Guid> componentUIds, FList<Channel<OnlineVariable>> channels)
        {
            ComponentUids = componentUIds;
            Channels = channels;
        }
    }

    public sealed class PausePolling : IPollingVariableDispatcherMessage
    {
        public Func<Task> OnPollPaused { get; }
        
        public PausePolling(Func<Task> onPollPaused)
            => OnPollPaused = onPollPaused;
    }

    public sealed class ContinuePoll : IPollingVariableDispatcherMessage
    {
        public int SessionId { get; }
        
        public int Generation { get; }
        
        public ContinuePoll(int sessionId, int generation)
        {
            SessionId = sessionId;
            Generation = generation;
        }
    }
}
