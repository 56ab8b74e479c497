/*
 * Base for network errors with the target; the timeout and session exceptions derive from it.
 */
namespace PlcCommunicationLibrary.Public.Exceptions;

/// <summary>
/// Ошибка взаимодействия с Target по сети
/// </summary>
public class CommunicationException : Exception
{
    public CommunicationException(string message)
        : base(message)
    {
    }
}
