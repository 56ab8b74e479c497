/*
 * Whether a completion's text is inserted as it is or with the indentation adjusted.
 */
namespace LanguageServerProxy.Messages.Completion;

public enum InsertTextMode
{
    AsIs,
    AdjustIndentation
}
