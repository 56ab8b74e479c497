/*
 * Converts between an index into the editor's text and the zero-based line and character the
 * language server counts in ("\n" ends a line; a "\r" before it is not part of the line).
 */
namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

internal static class TextPositions
{
    public static (uint Line, uint Character) ToLineCharacter(string text, int index)
    {
        index = Math.Clamp(index, 0, text.Length);
        var lineStart = index == 0 ? 0 : text.LastIndexOf('\n', index - 1) + 1;
        var line = 0;
        for (var i = 0; i < lineStart; i++)
            if (text[i] == '\n')
                line++;
        return ((uint)line, (uint)(index - lineStart));
    }

    /// <summary>
    /// The index of a line and character; a character past the line's end gives the line's end,
    /// a line past the last line gives the text's end.
    /// </summary>
    public static int ToIndex(string text, uint line, uint character)
    {
        var lineStart = 0;
        for (var current = 0u; current < line; current++)
        {
            var next = text.IndexOf('\n', lineStart);
            if (next < 0)
                return text.Length;
            lineStart = next + 1;
        }

        var lineEnd = text.IndexOf('\n', lineStart);
        if (lineEnd < 0)
            lineEnd = text.Length;
        if (lineEnd > lineStart && text[lineEnd - 1] == '\r')
            lineEnd--;
        return (int)Math.Min((long)lineStart + character, lineEnd);
    }

    public static int LineCount(string text) => text.Count(c => c == '\n') + 1;
}
