/*
 * Handed to every plug-in when the IDE leaves online mode: the plug-in stops showing online values
 * and debugger markers.
 */
namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class DisableOnlineModeCommand;
