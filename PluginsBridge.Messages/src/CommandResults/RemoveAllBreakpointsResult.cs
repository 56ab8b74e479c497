/*
 * Reply of the plug-ins bridge to RemoveAllBreakpointsCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class RemoveAllBreakpointsResult : Message
{
    private readonly bool _isFailure;

    private RemoveAllBreakpointsResult(bool isFailure) => _isFailure = isFailure;

    public static RemoveAllBreakpointsResult AsSuccessfully() => new(false);

    public static RemoveAllBreakpointsResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
