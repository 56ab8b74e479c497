/*
 * Joins arguments into one command-line string for a process start: an argument that is empty or
 * holds a space, tab or quote is put in quotes, with its inner quotes escaped.
 */
namespace JalmenexGaltenix.Infrastructure.Details;

public interface IJoinCommandLineArguments
{
    string Join(IEnumerable<string> arguments);
}

public sealed class JoinCommandLineArguments : IJoinCommandLineArguments
{
    public string Join(IEnumerable<string> arguments) =>
        string.Join(' ', arguments.Select(Quote));

    private static string Quote(string argument) =>
        argument.Length > 0 && argument.IndexOfAny([' ', '\t', '"']) < 0
            ? argument
            : $"\"{argument.Replace("\\\"", "\\\\\"").Replace("\"", "\\\"")}\"";
}
