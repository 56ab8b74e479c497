/*
 * Forwarded to the plug-in that owns a connection-settings component: apply that component's
 * settings to the device connection.
 */
namespace EditorModule.Messages.Commands;

public sealed class ApplyConnectionSettingsCommand
{
    public Guid ConnectionSettingsComponentUId { get; init; }
}
