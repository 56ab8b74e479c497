/*
 * A span of a document between two document positions, as plug-in commands carry it.
 */
namespace PluginsBridge.Messages;

public sealed class DocumentRange(DocumentPosition start, DocumentPosition end)
{
    public DocumentPosition Start { get; } = start;

    public DocumentPosition End { get; } = end;
}
