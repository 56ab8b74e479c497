/*
 * The parameterless form uses the localized PlcCommAlreadyRunnedExceptionMessage text; the string
 * form takes the caller's message verbatim.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class AlreadyRunnedException : Exception
{
    public AlreadyRunnedException(string message) : base(message)
    {
    }

    public AlreadyRunnedException() : base(Strings.PlcCommAlreadyRunnedExceptionMessage)
    {
    }
}
