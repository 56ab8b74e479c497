/*
 * What the text of an inline document is: variables, a test case or breakpoints.
 */
namespace LanguageServerProxy.Messages.InlineDocument;

public enum TextDocumentInlineKind
{
    Variables,
    TestCase,
    Breakpoints
}
