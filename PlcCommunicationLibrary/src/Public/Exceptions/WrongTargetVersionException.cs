/*
 * A WrongSessionException subtype; both constructors pass the localized
 * PlcCommWrongTargetVersionExceptionMessage text to the base.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public class WrongTargetVersionException : WrongSessionException
{
    public WrongTargetVersionException(string message) : base(Strings.PlcCommWrongTargetVersionExceptionMessage)
    {
    }

    public WrongTargetVersionException() : base(Strings.PlcCommWrongTargetVersionExceptionMessage)
    {
    }
}
