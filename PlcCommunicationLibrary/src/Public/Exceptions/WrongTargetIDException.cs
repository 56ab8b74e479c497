/*
 * A WrongSessionException subtype; both constructors pass the localized
 * PlcCommWrongTargetIDExceptionMessage text to the base.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public class WrongTargetIDException : WrongSessionException
{
    public WrongTargetIDException(string message) : base(Strings.PlcCommWrongTargetIDExceptionMessage)
    {
    }

    public WrongTargetIDException() : base(Strings.PlcCommWrongTargetIDExceptionMessage)
    {
    }
}
