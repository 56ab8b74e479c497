/*
 * Pauses polling the device (while online mode owns the connection); no payload, no reply.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Commands;

public class PauseDevicePollingCommand : Command;
