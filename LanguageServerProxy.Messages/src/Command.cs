/*
 * Base of the proxy messages that answer only with success or failure: the proxy calls OnSuccess
 * or OnFailure once the language server has replied.
 */
namespace LanguageServerProxy.Messages;

public abstract class Command : ILanguageServerMessage
{
    public Func<Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
