/*
 * Two empty marker messages whose type alone signals the breakpoints' initialization state.
 */
namespace OnlineMode.Application.Messages
{
    public sealed class BreakpointsInitialized
    {
    }

    public sealed class BreakpointsNotInitialized
    {
    }
}
