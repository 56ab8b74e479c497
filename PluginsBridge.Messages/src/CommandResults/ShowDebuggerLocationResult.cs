/*
 * Reply of the plug-ins bridge to ShowDebuggerLocationCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class ShowDebuggerLocationResult : Message
{
    private readonly bool _isFailure;

    private ShowDebuggerLocationResult(bool isFailure) => _isFailure = isFailure;

    public static ShowDebuggerLocationResult AsSuccessfully() => new(false);

    public static ShowDebuggerLocationResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
