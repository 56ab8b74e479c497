/*
 * Opens a debugging session on the device for the project of the given id and revision; the
 * header pins the reply to OpenDeviceCommunicationSessionResult.
 */
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

public class OpenDeviceCommunicationSessionCommand(
    ReturnAddressHeader<OpenDeviceCommunicationSessionResult> header,
    Guid projectUId,
    string projectRevision) : Command<ReturnAddressHeader<OpenDeviceCommunicationSessionResult>>(header)
{
    public Guid ProjectUId { get; } = projectUId;

    public string ProjectRevision { get; } = projectRevision;
}
