/*
 * Resumes the suspended thread with no stop condition.
 */
namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class ContinueExecutingCommand : Command
{
    public int SessionId { get; init; }
}
