/*
 * Reply of the plug-ins bridge to RemoveDebuggerMarkerCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class RemoveDebuggerMarkerResult : Message
{
    private readonly bool _isFailure;

    private RemoveDebuggerMarkerResult(bool isFailure) => _isFailure = isFailure;

    public static RemoveDebuggerMarkerResult AsSuccessfully() => new(false);

    public static RemoveDebuggerMarkerResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
