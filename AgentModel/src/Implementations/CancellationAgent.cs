/*
 * Hands out cancellation tokens and cancels them all together. Every public call becomes a message
 * to Self, so the source list and the flags change only inside the registered handlers. In
 * watching mode a Cancel becomes sticky: sources created afterwards start already canceled until
 * watching is started or stopped again.
 */
using AgentModel.Contract;

namespace AgentModel.Implementations;

public class CancellationAgent : BaseReplyAgent, ICancellationAgent
{
    /// <summary>
    /// Live sources; each leaves the list only when its DisposableCancellation sends a
    /// DisposeCommand.
    /// </summary>
    private readonly List<CancellationTokenSource> _cancellationCollection;
    private bool _isWatching;
    private bool _isCanceled;

    private sealed class DisposeCommand
    {
        public DisposeCommand(CancellationTokenSource tokenSource)
        {
            TokenSource = tokenSource;
        }

        public CancellationTokenSource TokenSource { get; }
    }

    private sealed class CancelCommand
    {
    }

    private sealed class CreateCancellationSourceCommand
    {
    }

    private sealed class StartWatchingCommand
    {
        /// <summary>
        /// The command is stateless, so one lazily created instance is reused for every send.
        /// </summary>
        private static readonly Lazy<StartWatchingCommand> _lazy = new(() => new StartWatchingCommand());

        private StartWatchingCommand()
        {
        }

        public static StartWatchingCommand Instance => _lazy.Value;
    }

    private sealed class StopWatchingCommand
    {
        private static readonly Lazy<StopWatchingCommand> _lazy = new(() => new StopWatchingCommand());

        private StopWatchingCommand()
        {
        }

        public static StopWatchingCommand Instance => _lazy.Value;
    }

    public CancellationAgent(IAgent<Exception> errorHandler) : base(errorHandler, null, null)
    {
        _cancellationCollection = new List<CancellationTokenSource>();

        this.RegisterHandler<CancelCommand>(Handle);
        this.RegisterAskHandler<CreateCancellationSourceCommand, DisposableCancellation>(Handle);
        this.RegisterHandler<DisposeCommand>(Handle);
        this.RegisterHandler<StartWatchingCommand>(Handle);
        this.RegisterHandler<StopWatchingCommand>(Handle);
    }

    private void Handle(StopWatchingCommand a)
    {
        _isWatching = false;
        // Leaving watch mode drops any sticky cancel, so new sources start uncanceled.
        _isCanceled = false;
    }

    private void Handle(StartWatchingCommand a)
    {
        _isWatching = true;
        _isCanceled = false;
    }

    public async Task<DisposableCancellation> CreateCancellationSource()
    {
        return await Self.Ask<DisposableCancellation>(new CreateCancellationSourceCommand());
    }

    public Task Cancel()
    {
        return Self.Send(new CancelCommand());
    }

    public Task StartWatching()
    {
        return Self.Send(StartWatchingCommand.Instance);
    }

    public Task StopWatching()
    {
        return Self.Send(StopWatchingCommand.Instance);
    }

    private void Handle(DisposeCommand c)
    {
        // Removed before disposing, so a later Cancel no longer reaches this source.
        _cancellationCollection.Remove(c.TokenSource);
        c.TokenSource.Dispose();
    }

    private DisposableCancellation Handle(CreateCancellationSourceCommand a)
    {
        var cancellation = new CancellationTokenSource();
        // Sticky cancel from watch mode: the token is already canceled when the caller receives
        // it.
        if (_isCanceled) cancellation.Cancel();

        _cancellationCollection.Add(cancellation);

        // Disposal is sent as a message rather than done here, so the list is still changed only
        // inside a handler.
        return new DisposableCancellation(() => Self.Send(new DisposeCommand(cancellation)), cancellation.Token);
    }

    private void Handle(CancelCommand a)
    {
        // The flag is set only while watching; existing sources are canceled either way but stay
        // listed until disposed.
        if (_isWatching) _isCanceled = true;

        foreach (var item in _cancellationCollection) item.Cancel();
    }
}
