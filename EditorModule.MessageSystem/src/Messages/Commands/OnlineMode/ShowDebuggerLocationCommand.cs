/*
 * Forwarded to the plug-in whose component holds the debugger's current location: bring that
 * location into view.
 */
namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class ShowDebuggerLocationCommand;
