/*
 * Extra marks of a completion item.
 */
namespace LanguageServerProxy.Messages.Completion;

public enum CompletionItemTag
{
    Deprecated
}
