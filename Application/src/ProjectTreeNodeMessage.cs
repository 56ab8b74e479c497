/*
 * Immutable message for a project tree node: text, an optional title and hint, and a severity. The
 * constructor is private, so instances come only from the three factory methods, each of which
 * fixes the severity.
 */
namespace Application;

public sealed class ProjectTreeNodeMessage
{
    public string? Title { get; }
    public string Message { get; }
    public string? Hint { get; }
    public MessageType Type { get; }

    /// <summary>
    /// Title and hint default to null when a caller omits them.
    /// </summary>
    private ProjectTreeNodeMessage(string message, MessageType type, string? title = null, string? hint = null)
    {
        Title = title;
        Message = message;
        Type = type;
        Hint = hint;
    }

    public static ProjectTreeNodeMessage AsError(string message, string? title = null, string? hint = null)
    {
        return new ProjectTreeNodeMessage(message, MessageType.Error, title, hint);
    }

    public static ProjectTreeNodeMessage AsWarning(string message, string? title = null, string? hint = null)
    {
        return new ProjectTreeNodeMessage(message, MessageType.Warning, title, hint);
    }

    public static ProjectTreeNodeMessage AsDefault(string message, string? title = null, string? hint = null)
    {
        return new ProjectTreeNodeMessage(message, MessageType.Default, title, hint);
    }

    public enum MessageType
    {
        Error,
        Warning,
        Default
    }
}
