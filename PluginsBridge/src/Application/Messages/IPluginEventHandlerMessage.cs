/*
 * Marker of the messages the plug-in event handler agent takes (the agent that hands the plug-ins'
 * editor events to the bus).
 */
namespace PluginsBridge.Application.Messages;

public interface IPluginEventHandlerMessage;
