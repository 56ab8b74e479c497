/*
 * Runs a self-rescheduling polling loop. StartPoll raises a generation number and polls once. Each
 * round then sends itself a ContinuePoll carrying that number after a pause of 100 ms when
 * channels are registered, or 1000 ms when none are. PausePolling and StopPoll clear the flag so
 * the next round ends the loop, and StopPoll also completes and drops all channels.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using OnlineMode.Application;
using OnlineMode.Application.Messages;
using System.Linq;
using System.Threading.Channels;
using EditorModule.Messages.OnlineMode;

namespace OnlineMode.Infrastructure;

internal sealed class PollingVariableDispatcher : BaseAgent<IPollingVariableDispatcherMessage>
{
    private bool _isPolling;
    /// <summary>
    /// Rounds from an older start carry a stale number and are dropped. For example, loop 3 has
    /// ContinuePoll(s, 3) pending when StopPoll and StartPoll arrive; the counter becomes 4, that
    /// message is ignored, and only one loop runs.
    /// </summary>
    private int _generation;
    private readonly IPollOnlineVariableService _pollOnlineVariableService;
    private readonly IDelayService _delayService;
    private readonly IAgent<Exception> _errorHandler;
    private readonly Dictionary<Guid, Channel<OnlineVariable>> _variableChannels = new();

    public PollingVariableDispatcher(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IPollOnlineVariableService pollOnlineVariableService,
        IDelayService delayService) : base(errorHandler, logAgent)
    {
        _pollOnlineVariableService = pollOnlineVariableService;
        _delayService = delayService;
        _errorHandler = errorHandler;
        RegisterHandler<StartPoll>(Handle);
        RegisterHandler<StopPoll>(Handle);
        RegisterHandler<RegisterChannels>(Handle);
        RegisterHandler<ContinuePoll>(Handle);
        RegisterHandler<PausePolling>(Handle);
    }

    /// <summary>
    /// Ignored while already polling, so a repeated StartPoll neither restarts nor duplicates the
    /// loop.
    /// </summary>
    private Task Handle(StartPoll c) =>
        Prelude.Some()
            .Where(_ => !_isPolling)
            .Tap(_ =>
            {
                _isPolling = true;
            })
            .Tap(_ =>
            {
                _generation++;
            })
            .Tap(_ => PollVariables(c.SessionId));

    private Task Handle(StopPoll command) =>
        Task.CompletedTask
            .Then(() => _isPolling = false)
            .Then(() =>
            {
                // Completing the writers lets readers of each channel see the end of the stream
                // before the dictionary forgets the channels.
                _variableChannels.Values
                    .ForEach(channel => channel.Writer.TryComplete());
            })
            .Then(() =>
            {
                _variableChannels.Clear();
            })
            .Then(() => command.OnPollStopped());

    /// <summary>
    /// Zip pairs uids with channels by position and stops at the shorter list; a uid seen again
    /// replaces its earlier channel.
    /// </summary>
    private void Handle(RegisterChannels c) =>
        c.ComponentUids.Zip(c.Channels).ForEach(tuple => _variableChannels[tuple.First] = tuple.Second);

    private Task Handle(ContinuePoll c) =>
        Prelude.Some()
            .Where(_ => c.Generation == _generation)
            .Tap(_ => PollVariables(c.SessionId));

    /// <summary>
    /// Leaves the generation unchanged, so a pending ContinuePoll passes its check but ends in
    /// PollVariables because the flag is false.
    /// </summary>
    private Task Handle(PausePolling c) => 
        Task.CompletedTask
            .Then(() => _isPolling = false)
            .Then(() => c.OnPollPaused());

    private Task PollVariables(int sessionId) =>
        Prelude.Some(_generation)
            .Where(_ => _isPolling)
            .IfElse(
                _ => _variableChannels.Count > 0,
                generation => _pollOnlineVariableService
                    .PollVariables(sessionId, _variableChannels)
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                            _errorHandler.Send(t.Exception!);
                        _delayService.Delay(100)
                            .Then(() => Self.Send(new ContinuePoll(sessionId, generation)));
                    }),
                generation =>
                    Task.CompletedTask.ContinueWith(_ =>
                    {
                        _delayService.Delay(1000)
                            .Then(() => Self.Send(new ContinuePoll(sessionId, generation)));
                    }))
            .Ignore();
}
