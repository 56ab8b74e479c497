/*
 * The public door to the bridge's translation of editor events, for the plug-in event handler:
 * ToBusMessage turns an event a plug-in raised into the bus message to publish, stamped with the
 * current project's id (see Translator.From; an event with no bus form throws
 * NotSupportedException).
 */
using MessageBus;

namespace PluginsBridge.Infrastructure;

public static class PluginEvents
{
    public static Message ToBusMessage(EditorModule.MessageSystem.Event ev, Guid projectId) =>
        Translator.From(ev, projectId);
}
