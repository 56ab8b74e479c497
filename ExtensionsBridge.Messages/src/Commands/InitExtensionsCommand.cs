/*
 * Tells the extensions bridge that a project has been opened or created (the main window's
 * presenter sends it when an open or create has ended): the extensions are initialised for it once.
 */
using MessageBus;

namespace ExtensionsBridge.Messages.Commands;

public sealed class InitExtensionsCommand : Command;
