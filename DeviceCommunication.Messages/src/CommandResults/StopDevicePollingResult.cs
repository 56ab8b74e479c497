/*
 * Memberless reply to StopDevicePollingCommand; its arrival alone tells the sender polling has
 * stopped.
 */
using MessageBus;

namespace DeviceCommunication.Messages.CommandResults;

public sealed class StopDevicePollingResult : Message;
