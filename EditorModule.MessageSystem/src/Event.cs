/*
 * Base of every editor event, the events plug-ins raise and the events the IDE hands to them; it
 * names the plug-in that sent it (default when the IDE is the sender).
 */
using UniformResourceName;

namespace EditorModule.MessageSystem;

public abstract class Event
{
    public Urn SenderPluginUrn { get; init; }
}
