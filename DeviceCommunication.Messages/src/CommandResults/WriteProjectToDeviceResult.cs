/*
 * Reply to WriteProjectToDeviceCommand: made by AsSuccessfully or by AsFailure with the exception that stopped it; Handle
 * runs the callback of the outcome it holds.
 */
using MessageBus;

namespace DeviceCommunication.Messages.CommandResults;

public sealed class WriteProjectToDeviceResult : Message
{
    private readonly Exception? _exception;

    private WriteProjectToDeviceResult(Exception? exception)
    {
        _exception = exception;
    }

    public static WriteProjectToDeviceResult AsSuccessfully() => new(null);

    public static WriteProjectToDeviceResult AsFailure(Exception exception) => new(exception);

    public Task Handle(Func<Task> onSuccess, Func<Exception, Task> onFailure) =>
        _exception is null ? onSuccess() : onFailure(_exception);
}
