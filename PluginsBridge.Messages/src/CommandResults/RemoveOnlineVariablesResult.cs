/*
 * Reply of the plug-ins bridge to RemoveOnlineVariablesCommand, built through AsSuccessfully or AsFailure; Handle runs
 * the callback of the outcome it holds.
 */
using MessageBus;

namespace PluginsBridge.Messages.CommandResults;

public sealed class RemoveOnlineVariablesResult : Message
{
    private readonly bool _isFailure;

    private RemoveOnlineVariablesResult(bool isFailure) => _isFailure = isFailure;

    public static RemoveOnlineVariablesResult AsSuccessfully() => new(false);

    public static RemoveOnlineVariablesResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
