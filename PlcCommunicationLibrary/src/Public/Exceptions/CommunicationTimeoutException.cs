/*
 * Timeout variant of CommunicationException, so a catch for CommunicationException also catches
 * it; with no message given it uses the localized timeout text.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

/// <summary>
/// Ошибка таймаута взаимодействия с Target
/// </summary>
public sealed class CommunicationTimeoutException : CommunicationException
{
    public CommunicationTimeoutException(string message) : base(message)
    {
    }

    public CommunicationTimeoutException() : base(Strings.PlcCommTimeoutExceptionMessage)
    {
    }
}
