/*
 * Reply of the plug-ins bridge to RequestBreakpointsCommand: the breakpoints of all plug-ins, or
 * a failure. Handle runs the callback of the outcome it holds.
 */
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class RequestBreakpointsResult : Message
{
    private readonly ImmutableArray<Breakpoint>? _breakpoints;

    private RequestBreakpointsResult(ImmutableArray<Breakpoint>? breakpoints) => _breakpoints = breakpoints;

    public static RequestBreakpointsResult AsSuccessfully(ImmutableArray<Breakpoint> breakpoints) => new(breakpoints);

    public static RequestBreakpointsResult AsFailure() => new(null);

    public Task Handle(Func<ImmutableArray<Breakpoint>, Task> onSuccess, Func<Task> onFailure) =>
        _breakpoints is { } breakpoints ? onSuccess(breakpoints) : onFailure();
}
