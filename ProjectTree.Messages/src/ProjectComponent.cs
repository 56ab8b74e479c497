/*
 * Base of the project components that ProjectTree events carry: every component has its unique id
 * and the URN of the plug-in that edits it.
 */
using UniformResourceName;

namespace ProjectTree.Messages;

public abstract class ProjectComponent
{
    public Guid UniqueId { get; init; }

    public Urn PluginUrn { get; init; }
}
