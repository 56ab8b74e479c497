/*
 * Turns the escapes written inside a section separator ([...] or <...>) into their characters:
 * \n, \r, \t, \0 and \\; any other escaped character stands for itself, so "\]" gives "]".
 */
using System.Text;

namespace SourceGenerator.Infrastructure.ElementsParser;

internal static class StringUnEscape
{
    internal static string Unescape(string source)
    {
        if (string.IsNullOrEmpty(source) || !source.Contains('\\'))
        {
            return source;
        }

        var result = new StringBuilder(source.Length);
        for (int i = 0; i < source.Length; i++)
        {
            // A trailing lone backslash is kept as it is.
            if (source[i] != '\\' || i == source.Length - 1)
            {
                result.Append(source[i]);
                continue;
            }

            i++;
            result.Append(source[i] switch
            {
                'n' => '\n',
                'r' => '\r',
                't' => '\t',
                '0' => '\0',
                var other => other
            });
        }

        return result.ToString();
    }
}
