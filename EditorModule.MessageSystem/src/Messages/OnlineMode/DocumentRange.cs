/*
 * A span of a plug-in's document between two positions.
 */
namespace EditorModule.Messages.OnlineMode;

public sealed class DocumentRange
{
    public DocumentPosition Start { get; init; }

    public DocumentPosition End { get; init; }
}
