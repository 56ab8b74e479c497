/*
 * A component as a plug-in event names it on the bus: its id and its current name.
 */
namespace PluginsBridge.Messages;

public sealed class Component
{
    public Guid ComponentUId { get; init; }

    public string Name { get; init; }
}
