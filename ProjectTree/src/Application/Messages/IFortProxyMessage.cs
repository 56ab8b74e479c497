/*
 * Marks the messages of FortProxy, the agent in front of the build system and package manager
 * (<exe>/Compiler/bin/fort). The build job adds its messages.
 */
namespace ProjectTree.Application.Messages;

public interface IFortProxyMessage;
