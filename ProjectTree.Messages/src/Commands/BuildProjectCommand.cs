/*
 * Asks ProjectTree to build the open project; it carries nothing and expects no reply.
 */
using MessageBus;

namespace ProjectTree.Messages.Commands;

public class BuildProjectCommand : Command;
