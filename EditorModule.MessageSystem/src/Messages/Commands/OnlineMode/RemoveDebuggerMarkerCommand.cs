/*
 * Forwarded to the plug-in of a component: remove the debugger's location marker from it.
 */
namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class RemoveDebuggerMarkerCommand
{
    public Guid ComponentUId { get; init; }
}
