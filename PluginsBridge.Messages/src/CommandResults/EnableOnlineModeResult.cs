/*
 * Reply of the plug-ins bridge to EnableOnlineModeCommand. On success it holds the variable
 * channels the plug-ins opened, the components that entered online mode and the breakpoints the
 * plug-ins hold; Handle runs the callback of the outcome it holds.
 */
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class EnableOnlineModeResult : Message
{
    private readonly bool _isFailure;
    private readonly ImmutableArray<OnlineVariableChannel> _variableChannels;
    private readonly ImmutableArray<Guid> _componentUIds;
    private readonly ImmutableArray<Breakpoint> _breakpoints;

    private EnableOnlineModeResult(bool isFailure, ImmutableArray<OnlineVariableChannel> variableChannels,
        ImmutableArray<Guid> componentUIds, ImmutableArray<Breakpoint> breakpoints)
    {
        _isFailure = isFailure;
        _variableChannels = variableChannels;
        _componentUIds = componentUIds;
        _breakpoints = breakpoints;
    }

    public static EnableOnlineModeResult AsSuccessfully(ImmutableArray<OnlineVariableChannel> variableChannels,
        ImmutableArray<Guid> componentUIds, ImmutableArray<Breakpoint> breakpoints) =>
        new(false, variableChannels, componentUIds, breakpoints);

    public static EnableOnlineModeResult AsFailure() => new(true, [], [], []);

    public Task Handle(Func<ImmutableArray<OnlineVariableChannel>, ImmutableArray<Guid>, ImmutableArray<Breakpoint>, Task> onSuccess,
        Func<Task> onFailure) =>
        _isFailure ? onFailure() : onSuccess(_variableChannels, _componentUIds, _breakpoints);
}
