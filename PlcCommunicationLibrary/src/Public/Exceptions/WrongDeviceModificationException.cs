/*
 * A WrongSessionException subtype; both constructors pass the localized
 * PlcCommWrongModificatonExceptionMessage text to the base.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public class WrongDeviceModificationException : WrongSessionException
{
    public WrongDeviceModificationException(string message) : base(Strings.PlcCommWrongModificatonExceptionMessage)
    {
    }

    public WrongDeviceModificationException() : base(Strings.PlcCommWrongModificatonExceptionMessage)
    {
    }
}
