/*
 * Raised by the plug-in that owns a connection-settings component when its settings could not
 * be applied.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ConnectionSettingsNotAppliedEvent : Event
{
    public Guid ConnectionSettingsComponentUId { get; init; }
}
