/*
 * Has only a message constructor, so every instance carries text chosen by the code that throws
 * it.
 */
namespace PlcCommunicationLibrary.Public.Exceptions;

/// <summary>
/// На вход либы пользователем передано неправильное значение
/// </summary>
public sealed class WrongInputDataException : Exception
{
    public WrongInputDataException(string message)
        : base(message)
    {
    }
}
