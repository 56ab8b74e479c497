/*
 * Resumes a paused polling of the device; no payload, no reply.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Commands;

public class ResumeDevicePollingCommand : Command;
