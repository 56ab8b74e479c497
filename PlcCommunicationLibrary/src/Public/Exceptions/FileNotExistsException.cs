/*
 * Exception with a localized default message; the string constructor replaces it with the caller's
 * text unchanged.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class FileNotExistsException : Exception
{
    public FileNotExistsException(string message) : base(message)
    {
    }

    public FileNotExistsException() : base(Strings.PlcCommFileNotExistsExceptionMessage)
    {
    }
}
