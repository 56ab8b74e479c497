/*
 * Closes the open debugging session on the device. The sender passes the reply channel; the
 * constructor wraps it into the header the handler reads.
 */
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

public class CloseDeviceCommunicationSessionCommand(IMessageChannel<CloseDeviceCommunicationSessionResult> channel)
    : Command<ReturnAddressHeader<CloseDeviceCommunicationSessionResult>>(
        new ReturnAddressHeader<CloseDeviceCommunicationSessionResult>(channel));
