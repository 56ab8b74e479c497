/*
 * Reply to CloseDeviceCommunicationSessionCommand: made by AsSuccessfully or by AsFailure with the exception that stopped it; Handle
 * runs the callback of the outcome it holds.
 */
using MessageBus;

namespace DeviceCommunication.Messages.CommandResults;

public sealed class CloseDeviceCommunicationSessionResult : Message
{
    private readonly Exception? _exception;

    private CloseDeviceCommunicationSessionResult(Exception? exception)
    {
        _exception = exception;
    }

    public static CloseDeviceCommunicationSessionResult AsSuccessfully() => new(null);

    public static CloseDeviceCommunicationSessionResult AsFailure(Exception exception) => new(exception);

    public Task Handle(Func<Task> onSuccess, Func<Exception, Task> onFailure) =>
        _exception is null ? onSuccess() : onFailure(_exception);
}
