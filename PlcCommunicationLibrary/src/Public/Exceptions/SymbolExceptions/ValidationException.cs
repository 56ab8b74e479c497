/*
 * Exception that can be created bare, with the runtime's default message, or with explicit text.
 */
namespace PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;

/// <summary>
/// Переменная дала неверное значение
/// </summary>
public class ValidationException : Exception
{
    public ValidationException()
    {
    }

    public ValidationException(string message)
        : base(message)
    {
    }
}
