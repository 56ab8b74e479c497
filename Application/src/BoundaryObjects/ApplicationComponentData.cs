/*
 * Immutable holder for a component's name, version, version history link and group name, each set
 * once through the constructor.
 */
using AgentModel.Messages;

namespace Application.BoundaryObjects;

public sealed class ApplicationComponentData (
    string name,
    string version,
    string versionHistoryLink,
    string groupName
)
{
    public string Name { get; } = name;
    public string Version { get; } = version;
    public string VersionHistoryLink { get; } = versionHistoryLink;
    public string GroupName { get; } = groupName;
}
