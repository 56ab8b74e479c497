/*
 * Exception with a localized default message for failed login; the string constructor uses the
 * caller's text instead.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class WrongCredtionalException : Exception
{
    public WrongCredtionalException(string message) : base(message)
    {
    }

    public WrongCredtionalException() : base(Strings.PlcCommWrongCredentialExceptionMessage)
    {
    }
}
