/*
 * Reply of the plug-ins bridge to UpdateDebuggerLocationCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class UpdateDebuggerLocationResult : Message
{
    private readonly bool _isFailure;

    private UpdateDebuggerLocationResult(bool isFailure) => _isFailure = isFailure;

    public static UpdateDebuggerLocationResult AsSuccessfully() => new(false);

    public static UpdateDebuggerLocationResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
