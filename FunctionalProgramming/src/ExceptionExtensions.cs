/*
 * Builds diagnostic text for an exception. GetFullStackTrace writes the exception's own text, then
 * any trace stored under the "StackTraceAtFailure" key of Exception.Data, then does the same for
 * the inner exception by recursion. GetSavedStackTrace reads only that stored trace.
 */
using System.Text;

namespace FunctionalProgramming;

/// <summary>
/// Расширения для Exception, помогающие извлекать расширенную трассировку стека и сохранённые stack trace
/// при формировании Failure.
/// </summary>
public static class ExceptionExtensions
{
    /// <summary>
    /// Возвращает полную трассировку стека исключения, включая вложенные исключения и дополнительный
    /// трейс, сохранённый при создании Failure (если есть).
    /// Если в <see cref="Exception"/> нет сохранённого трейса, то возвращает только трассировку стека текущего
    /// исключения, ключую все вложенные исключения.
    /// </summary>
    /// <param name="ex">Исключение, из которого нужно получить трассировку</param>
    /// <returns>Многострочная строка с подробной информацией об исключении, его типе, сообщении,
    /// трассировке стека и цепочке вложенных исключений</returns>
    public static string GetFullStackTrace(this Exception ex)
    {
        var sb = new StringBuilder();

        sb.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
        sb.AppendLine(ex.StackTrace);

        // The entry is used only when it holds a string; an entry of any other type is skipped as
        // if absent.
        if (ex.Data.Contains("StackTraceAtFailure") && ex.Data["StackTraceAtFailure"] is string capturedStack)
        {
            sb.AppendLine("--- Stack trace at failure creation ---");
            sb.AppendLine(capturedStack);
        }

        if (ex.InnerException != null)
        {
            sb.AppendLine("--- Inner Exception ---");
            // The recursion walks the whole InnerException chain, so every level adds its own text
            // and its own saved trace, each behind an Inner Exception marker.
            sb.Append(ex.InnerException.GetFullStackTrace());
        }

        return sb.ToString();
    }

    /// <summary>
    /// Возвращает stack trace, сохранённый при создании <see cref="Failure"/> на основе исключения,
    /// если он присутствует в <see cref="Exception.Data"/>.
    /// </summary>
    /// <param name="ex">Исключение, для которого требуется получить сохранённый stack trace</param>
    /// <returns>Строка с сохранённым stack trace или <c>null</c>, если ключ отсутствует</returns>
    public static string? GetSavedStackTrace(this Exception ex)
    {
        // Returns null both when the key is absent and when its value is not a string.
        if (ex.Data.Contains("StackTraceAtFailure") && ex.Data["StackTraceAtFailure"] is string trace)
        {
            return trace;
        }

        return null;
    }
}
