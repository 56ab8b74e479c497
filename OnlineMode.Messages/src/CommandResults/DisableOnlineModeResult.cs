/*
 * Reply to DisableOnlineModeCommand, built through AsSuccessfully or AsFailure; Handle runs the
 * callback of the outcome it holds.
 */
using MessageBus;

namespace OnlineMode.Messages.CommandResults;

public sealed class DisableOnlineModeResult : Message
{
    private readonly bool _isFailure;

    private DisableOnlineModeResult(bool isFailure) => _isFailure = isFailure;

    public static DisableOnlineModeResult AsSuccessfully() => new(false);

    public static DisableOnlineModeResult AsFailure() => new(true);

    public Task Handle(Func<Task> onSuccess, Func<Task> onFailure) => _isFailure ? onFailure() : onSuccess();
}
