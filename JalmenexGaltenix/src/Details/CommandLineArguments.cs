/*
 * The program's command line as the desktop lifetime hands it over: the first argument that is not
 * an option ("-x"/"--x") is the project file to open at start.
 */
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class CommandLineArguments(string[]? args)
{
    public IReadOnlyList<string> Arguments { get; } = args ?? [];

    public Option<string> ProjectFileName =>
        Arguments.FirstOrDefault(argument => !argument.StartsWith('-')).AsOption();
}
