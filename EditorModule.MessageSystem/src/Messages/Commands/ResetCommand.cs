/*
 * Handed to every plug-in when the IDE drops the current project (before another one is created or
 * opened): the plug-in forgets the components of that project.
 */
namespace EditorModule.Messages.Commands;

public sealed class ResetCommand;
