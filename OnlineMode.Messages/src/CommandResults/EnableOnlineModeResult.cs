/*
 * Reply to EnableOnlineModeCommand, built only through its two factories: success says whether
 * forced variables were found on the device, failure may carry the error to show.
 */
using MessageBus;

namespace OnlineMode.Messages.CommandResults;

public sealed class EnableOnlineModeResult : Message
{
    private EnableOnlineModeResult(bool isFailure, bool hasForcedVariables, ErrorData? errorData)
    {
        IsFailure = isFailure;
        HasForcedVariables = hasForcedVariables;
        ErrorData = errorData;
    }

    public bool IsFailure { get; }

    public bool HasForcedVariables { get; }

    public ErrorData? ErrorData { get; }

    public static EnableOnlineModeResult AsSuccessfully(bool hasForcedVariables) => new(false, hasForcedVariables, null);

    public static EnableOnlineModeResult AsFailure(ErrorData? errorData) => new(true, false, errorData);
}
