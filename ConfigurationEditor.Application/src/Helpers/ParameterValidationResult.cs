/*
 * Holds the outcome of checking one parameter: a parsed value on success, or an error text with
 * optional help on failure.
 */
using System.Runtime.CompilerServices;

namespace ConfigurationEditor.Application.Helpers;

internal class ParameterValidationResult
{
    public bool IsSuccess { get; }
    public string? ErrorMessage { get; }
    public string? HelpMessage { get; }
    public object? ParsedValue { get; }
    /// <summary>
    /// Throws if the stored value is not a T, including a null unboxed to a value type.
    /// </summary>
    public T GetValue<T>() => (T)ParsedValue!;

    /// <summary> Код ошибки (соответствует номеру строки в коде) </summary>
    public int ErrorCode { get; }

    private ParameterValidationResult(bool success, string? errorText, object? parsedValue, string? helpMessage, int errorCode)
    {
        IsSuccess = success;
        ErrorMessage = errorText;
        ParsedValue = parsedValue;
        HelpMessage = helpMessage;
        ErrorCode = errorCode;
    }

    public static ParameterValidationResult Success(object? value = null)
        => new ParameterValidationResult(true, null, value, null, 0);

    /// <summary>
    /// Leaving errorCode out lets the compiler fill in the caller's line.
    /// </summary>
    public static ParameterValidationResult Fail(
        string errorText,
        string? helpMessage = null,
        [CallerLineNumber] int errorCode = 0)
        => new ParameterValidationResult(false, errorText, null, helpMessage, errorCode);
}
