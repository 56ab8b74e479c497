/*
 * The message argument fills the {0} slot of the localized service-creation message, so the passed
 * text appears inside it; the parameterless form uses the resource text as stored.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class ServiceCreateException : Exception
{
    public ServiceCreateException(string message) : base(
        string.Format(Strings.PlcCommServiceCreateExceptionMessage, message))
    {
    }

    public ServiceCreateException() : base(Strings.PlcCommServiceCreateExceptionMessage)
    {
    }
}
