/*
 * Carries the breakpoints to remove from a debug session; it has the same shape as AddBreakpoints
 * and stores the list unchecked.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal class RemoveBreakpoints : AggregateCommand
{
    public RemoveBreakpoints(FList<Breakpoint> breakpoints)
    {
        Breakpoints = breakpoints;
    }

    internal FList<Breakpoint> Breakpoints { get; }
}
