/*
 * Handed to every plug-in when the user removes all breakpoints: the plug-in drops the breakpoints
 * it holds.
 */
namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class RemoveAllBreakpointsCommand;
