/*
 * Exception with a localized default message; the string constructor uses the caller's text
 * instead of that message.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class ServiceUnavailableException : Exception
{
    public ServiceUnavailableException() : base(Strings.PlcComServiceUnavailableExceptionMessage)
    {
    }

    public ServiceUnavailableException(string exception) : base(exception)
    {
    }
}
