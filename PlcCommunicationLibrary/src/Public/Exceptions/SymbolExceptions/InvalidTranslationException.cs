/*
 * Exception with only a message constructor; its text comes entirely from the code that throws it.
 */
namespace PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;

/// <summary>
/// Символьный JSON файл ссылается на файлы, которые не смогли найти
/// </summary>
public class InvalidTranslationException : Exception
{
    public InvalidTranslationException(string message)
        : base(message)
    {
    }
}
