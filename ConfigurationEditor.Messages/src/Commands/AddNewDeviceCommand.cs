/*
 * Asks the configuration editor to create a device component: CorrelationId becomes its id, and
 * it gets the name and the folder it is stored in. Answered with an AddNewDeviceResult sent to the
 * header's channel.
 */
using ConfigurationEditor.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace ConfigurationEditor.Messages.Commands;

public class AddNewDeviceCommand(ReturnAddressHeader<AddNewDeviceResult> header)
    : Command<ReturnAddressHeader<AddNewDeviceResult>>(header)
{
    public Guid CorrelationId { get; init; }

    public string DeviceName { get; init; } = string.Empty;

    public string Path { get; init; } = string.Empty;
}
