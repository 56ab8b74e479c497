/*
 * Stops talking to the device until polling is started again. The sender passes the reply
 * channel; the constructor wraps it into the header the handler reads.
 */
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

public class DisconnectDeviceCommand(IMessageChannel<DisconnectDeviceResult> channel)
    : Command<ReturnAddressHeader<DisconnectDeviceResult>>(new ReturnAddressHeader<DisconnectDeviceResult>(channel));
