/*
 * Asks ProjectTree to write the open project to the device. It carries nothing and expects no
 * reply: ProjectTree gathers the files and hands them to DeviceCommunication's command of the same
 * name.
 */
using MessageBus;

namespace ProjectTree.Messages.Commands;

public class WriteProjectToDeviceCommand : Command;
