/*
 * Carries the breakpoints to add to a debug session, stored as given without checks.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal class AddBreakpoints : AggregateCommand
{
    public AddBreakpoints(FList<Breakpoint> breakpoints)
    {
        Breakpoints = breakpoints;
    }

    internal FList<Breakpoint> Breakpoints { get; }
}
