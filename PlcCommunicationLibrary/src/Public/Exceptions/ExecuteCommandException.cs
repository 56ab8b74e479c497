/*
 * Exception for a command that failed inside the library. Besides a default message and free text,
 * it can be built from a numeric service error code, which ErrorNumToString turns into a localized
 * message.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

/// <summary>
/// Во время выполнения команды (Исполнения) возникла проблема на уровне либы, не Target
/// </summary>
public sealed class ExecuteCommandException : Exception
{
    public ExecuteCommandException() : base(Strings.PlcCommExecuteCommandExceptionMessage)
    {
    }

    public ExecuteCommandException(string message) : base(message)
    {
    }

    public ExecuteCommandException(int ServiceError) : base(ErrorNumToString(ServiceError))
    {
    }

    /// <summary>
    /// Codes 1 to 9 each select a fixed resource string. Any other value, including 0 or a
    /// negative, falls to the default branch, which formats the number into the unknown-result
    /// message, so code 12 yields that text with 12 in its placeholder.
    /// </summary>
    private static string ErrorNumToString(int ErrorNum)
    {
        switch (ErrorNum)
        {
            case 1:
                return Strings.PlcCommExecuteCommandExceptionMessageTooBigData;
            case 2:
                return Strings.PlcCommExecuteCommandExceptionMessageWriteError;
            case 3:
                return Strings.PlcCommExecuteCommandExceptionMessageWaitError;
            case 4:
                return Strings.PlcCommExecuteCommandExceptionMessageReadError;
            case 5:
                return Strings.PlcCommExecuteCommandExceptionMessageNotSupported;
            case 6:
                return Strings.PlcCommExecuteCommandExceptionMessageBadData;
            case 7:
                return Strings.PlcCommExecuteCommandExceptionMessageWrongState;
            case 8:
                return Strings.PlcCommExecuteCommandExceptionMessageBadResult;
            case 9:
                return Strings.PlcCommExecuteCommandExceptionMessageWrongBroker;
            default:
                return string.Format(Strings.PlcCommExecuteCommandMessageUnknownResultOfException, ErrorNum);
        }
    }
}
