/*
 * Names the document of one inline control by the id it was registered under.
 */
namespace LanguageServerProxy.Messages.InlineDocument;

public sealed class InlineDocumentIdentifier : DocumentIdentifier
{
    public Guid UniqueId { get; init; }
}
