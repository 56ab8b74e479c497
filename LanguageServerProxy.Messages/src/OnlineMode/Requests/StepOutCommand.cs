/*
 * Resumes the suspended thread so that it steps out of the current body; it also stops on entering any of
 * the given program files.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class StepOutCommand : Command
{
    public int SessionId { get; init; }

    public ImmutableArray<string> ProgramFileNames { get; init; }
}
