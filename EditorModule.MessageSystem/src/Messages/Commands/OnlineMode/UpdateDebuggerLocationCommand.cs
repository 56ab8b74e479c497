/*
 * Forwarded to the plug-in of a component where the debugger stopped: mark that range of the
 * component's document as the current location.
 */
using EditorModule.Messages.OnlineMode;

namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class UpdateDebuggerLocationCommand
{
    public Guid ComponentUId { get; init; }

    public DocumentRange Range { get; init; }
}
