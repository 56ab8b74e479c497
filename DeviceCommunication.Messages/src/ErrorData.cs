/*
 * What went wrong when a device session could not be opened: a title and a message for the user,
 * and whether it is only a warning.
 */
namespace DeviceCommunication.Messages;

public sealed class ErrorData(bool isWarning, string header, string message)
{
    public bool IsWarning { get; } = isWarning;

    public string Header { get; } = header;

    public string Message { get; } = message;
}
