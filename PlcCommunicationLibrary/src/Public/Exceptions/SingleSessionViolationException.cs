/*
 * A WrongSessionException subtype, so wrong-session handlers catch it; the parameterless form
 * inherits the base's localized wrong-session message.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public class SingleSessionViolationException : WrongSessionException
{
    public SingleSessionViolationException()
    {
    }

    public SingleSessionViolationException(string message)
        : base(message)
    {
    }
}
