/*
 * Part of the stand-in for "fort", the build system and package manager (see Program.cs).
 * A parsed fort command line: the command (the first word), its arguments (the other words) and
 * its options ("--name value"). Project is the --project folder or the working directory;
 * RegistryPath is Compiler/registry, beside the bin folder fort runs from.
 */
namespace FortStandIn;

internal sealed record CommandLine(string Command, IReadOnlyList<string> Arguments, IReadOnlyDictionary<string, string> Options)
{
    public string ProjectPath => Path.GetFullPath(Options.TryGetValue("project", out var project) ? project : Directory.GetCurrentDirectory());

    public static string RegistryPath => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "registry"));

    /// <summary>
    /// The argument at the index, or a refusal naming what is missing.
    /// </summary>
    public string Argument(int index, string name) =>
        index < Arguments.Count ? Arguments[index] : throw new FortException($"{Command}: missing {name}");

    public static CommandLine Parse(string[] args)
    {
        var words = new List<string>();
        var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--", StringComparison.Ordinal))
            {
                if (i + 1 >= args.Length)
                    throw new FortException($"option {args[i]} needs a value");
                options[args[i][2..]] = args[++i];
            }
            else
                words.Add(args[i]);
        }

        return new CommandLine(words.FirstOrDefault() ?? string.Empty, words.Skip(1).ToList(), options);
    }
}

/// <summary>
/// A refusal: fort prints its message on stderr and exits with 1.
/// </summary>
internal sealed class FortException(string message) : Exception(message);
