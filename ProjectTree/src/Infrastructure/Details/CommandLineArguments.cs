/*
 * The command-line arguments of the program (the desktop lifetime's Args), empty when there are
 * none or when ProjectTree was built before the lifetime existed.
 */
namespace ProjectTree.Infrastructure.Details;

public sealed class CommandLineArguments(string[]? args)
{
    public IReadOnlyList<string> Args { get; } = args ?? [];
}
