/*
 * Reply to DisconnectDeviceCommand: made by AsSuccessfully or by AsFailure with the exception that stopped it; Handle
 * runs the callback of the outcome it holds.
 */
using MessageBus;

namespace DeviceCommunication.Messages.CommandResults;

public sealed class DisconnectDeviceResult : Message
{
    private readonly Exception? _exception;

    private DisconnectDeviceResult(Exception? exception)
    {
        _exception = exception;
    }

    public static DisconnectDeviceResult AsSuccessfully() => new(null);

    public static DisconnectDeviceResult AsFailure(Exception exception) => new(exception);

    public Task Handle(Func<Task> onSuccess, Func<Exception, Task> onFailure) =>
        _exception is null ? onSuccess() : onFailure(_exception);
}
