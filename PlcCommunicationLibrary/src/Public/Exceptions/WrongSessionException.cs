/*
 * Base of the session-related exceptions and itself a CommunicationException; DebugService throws
 * its parameterless form when the session lacks its debug part.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public class WrongSessionException : CommunicationException
{
    public WrongSessionException(string message) : base(message)
    {
    }

    public WrongSessionException() : base(Strings.PlcCommWrongSessionExceptionMessage)
    {
    }
}
