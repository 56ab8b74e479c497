/*
 * Which breakpoints the plug-ins hold: none, some set on the device, some not set; the last two
 * can be combined.
 */
namespace OnlineMode.Messages;

[Flags]
public enum BreakpointsState
{
    NoBreakpoints = 0,
    Initialized = 1,
    NotInitialized = 2
}
