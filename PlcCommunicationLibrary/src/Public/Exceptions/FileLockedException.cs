/*
 * The string form inserts the given text into the {0} slot of the localized locked-file message;
 * the parameterless form uses the resource text as stored.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;

public sealed class FileLockedException : Exception
{
    public FileLockedException(string message) : base(string.Format(Strings.PlcCommFileLockedExceptionMessage, message))
    {
    }

    public FileLockedException() : base(Strings.PlcCommFileLockedExceptionMessage)
    {
    }
}
