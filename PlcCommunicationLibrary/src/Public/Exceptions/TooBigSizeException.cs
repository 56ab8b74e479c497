/*
 * Exception with a localized default message; the string constructor replaces it with the caller's
 * own text.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class TooBigSizeException : Exception
{
    public TooBigSizeException(string message) : base(message)
    {
    }

    public TooBigSizeException() : base(Strings.PlcCommTooBigSizeExceptionMessage)
    {
    }
}
