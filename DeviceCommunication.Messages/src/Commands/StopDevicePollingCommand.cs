/*
 * Stops polling the device; the header pins the reply to StopDevicePollingResult.
 */
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

public class StopDevicePollingCommand(ReturnAddressHeader<StopDevicePollingResult> header)
    : Command<ReturnAddressHeader<StopDevicePollingResult>>(header);
