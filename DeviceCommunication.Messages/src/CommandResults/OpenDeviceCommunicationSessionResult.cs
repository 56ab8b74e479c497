/*
 * Reply to OpenDeviceCommunicationSessionCommand: the session id and connection point of the
 * opened session, or what went wrong. A failure without error data (the cause went to the error
 * handler) hands Handle's failure callback a general error, so the reader always gets one.
 */
using MessageBus;

namespace DeviceCommunication.Messages.CommandResults;

public sealed class OpenDeviceCommunicationSessionResult : Message
{
    private static readonly ErrorData UnknownError = new(
        false,
        "Online mode failed",
        "The communication session with the device could not be opened.");

    private readonly int _sessionId;
    private readonly string _connectionPoint;
    private readonly ErrorData? _error;

    private OpenDeviceCommunicationSessionResult(int sessionId, string connectionPoint, ErrorData? error)
    {
        _sessionId = sessionId;
        _connectionPoint = connectionPoint;
        _error = error;
    }

    public static OpenDeviceCommunicationSessionResult AsSuccessfully(int sessionId, string connectionPoint) =>
        new(sessionId, connectionPoint, null);

    public static OpenDeviceCommunicationSessionResult AsFailure(ErrorData error) =>
        new(0, string.Empty, error);

    public static OpenDeviceCommunicationSessionResult AsFailure() =>
        new(0, string.Empty, UnknownError);

    public Task Handle(Func<int, string, Task> onSuccess, Func<ErrorData, Task> onFailure) =>
        _error is null ? onSuccess(_sessionId, _connectionPoint) : onFailure(_error);
}
