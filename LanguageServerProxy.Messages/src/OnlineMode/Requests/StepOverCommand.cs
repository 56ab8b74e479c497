/*
 * Resumes the suspended thread so that it steps over the current statement; it also stops on entering any of
 * the given program files.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class StepOverCommand : Command
{
    public int SessionId { get; init; }

    public ImmutableArray<string> ProgramFileNames { get; init; }
}
