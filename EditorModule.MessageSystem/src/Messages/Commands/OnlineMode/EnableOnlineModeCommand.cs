/*
 * Handed to every plug-in when the IDE enters online mode for a debug session, with the places
 * where breakpoints can be set. A plug-in answers while handling it: AddVariableChannel for each
 * of its components that shows online variables (the IDE writes that component's values into the
 * channel), AddBreakpoints with the breakpoints it holds. Several plug-ins may answer at once.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using EditorModule.Messages.OnlineMode;

namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class EnableOnlineModeCommand
{
    private readonly ConcurrentQueue<(Guid ComponentUId, Channel<OnlineVariable> Channel)> _variableChannels = new();
    private readonly ConcurrentQueue<Breakpoint> _breakpoints = new();

    public ImmutableArray<PossibleBreakpoint> PossibleBreakpoints { get; init; } = ImmutableArray<PossibleBreakpoint>.Empty;

    public int SessionId { get; init; }

    public ImmutableArray<(Guid ComponentUId, Channel<OnlineVariable> Channel)> VariableChannels => [.. _variableChannels];

    public ImmutableArray<Breakpoint> Breakpoints => [.. _breakpoints];

    public void AddVariableChannel(Guid componentUId, Channel<OnlineVariable> channel) =>
        _variableChannels.Enqueue((componentUId, channel));

    public void AddBreakpoints(IEnumerable<Breakpoint> breakpoints)
    {
        foreach (var breakpoint in breakpoints)
            _breakpoints.Enqueue(breakpoint);
    }
}
