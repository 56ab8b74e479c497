/*
 * Stand-in for "fort", the build system and package manager that the program starts from
 * <app>/Compiler/bin/fort.exe. It is not the real tool: it knows "--version" and the package
 * commands of the library manager, each a named entry of Commands (a later command is one more
 * entry):
 *   fort --version                       prints the version
 *   fort list [--project DIR]            prints the project's libraries as JSON
 *   fort attach NAME [--project DIR]     attaches a registry library to the project
 *   fort detach NAME [--project DIR]     detaches it
 * The project is the folder holding a .galtenix file (default: the working directory); its
 * attached libraries are kept in DIR/fort.json. The registry is Compiler/registry beside bin.
 * Exit codes: 0 done, 1 refused (the reason on stderr), 2 bad command line.
 */
namespace FortStandIn;

internal static class Program
{
    public const string Version = "1.0.0";

    /// <summary>
    /// The commands by name: each gets the parsed command line and returns the exit code.
    /// </summary>
    private static readonly Dictionary<string, Func<CommandLine, int>> Commands = new(StringComparer.OrdinalIgnoreCase)
    {
        ["list"] = PackageCommands.List,
        ["attach"] = PackageCommands.Attach,
        ["detach"] = PackageCommands.Detach,
        ["build"] = BuildCommand.Build
    };

    private static int Main(string[] args)
    {
        if (args.Any(arg => arg is "--version" or "-V"))
        {
            Console.Out.WriteLine(Version);
            return 0;
        }

        CommandLine commandLine;
        try
        {
            commandLine = CommandLine.Parse(args);
        }
        catch (FortException exception)
        {
            return Usage(exception.Message);
        }

        if (!Commands.TryGetValue(commandLine.Command, out var command))
            return Usage(commandLine.Command.Length == 0 ? "no command given" : $"unknown command '{commandLine.Command}'");

        try
        {
            return command(commandLine);
        }
        catch (Exception exception) when (exception is FortException or IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            Console.Error.WriteLine($"error: {exception.Message}");
            return 1;
        }
    }

    private static int Usage(string problem)
    {
        Console.Error.WriteLine($"error: {problem}");
        Console.Error.WriteLine($"usage: fort --version | fort <{string.Join('|', Commands.Keys)}> [arguments] [--project DIR]");
        return 2;
    }
}
