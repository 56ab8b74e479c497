/*
 * Asks the configuration editor to create a device component: CorrelationId becomes its id, and
 * it gets the name and the folder it is stored in. Answered with an AddNewDeviceResult.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Commands;

public class AddNewDeviceCommand : Command
{
    public Guid CorrelationId { get; init; }

    public string DeviceName { get; init; } = string.Empty;

    public string Path { get; init; } = string.Empty;
}
