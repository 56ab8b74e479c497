/*
 * Converts a language server range to an online mode range, copying the line and character of each
 * position unchanged.
 */
namespace Application;

internal static class Translator
{
    internal static OnlineMode.Messages.Range To(LanguageServerProxy.Messages.Range range)
    {
        return new OnlineMode.Messages.Range(To(range.Start), To(range.End));
    }

    private static OnlineMode.Messages.Position To(LanguageServerProxy.Messages.Position position)
    {
        return new OnlineMode.Messages.Position(position.Line, position.Character);
    }
}
