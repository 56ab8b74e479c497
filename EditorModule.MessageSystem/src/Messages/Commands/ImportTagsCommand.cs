/*
 * Forwarded to the plug-in that edits a slave device: import into it the tags of a configurator
 * device, whose files (where its tag map is kept) are named; TagMap is the map itself (JSON,
 * {"Parameters":[{"Type","Name","AccessRights","Optional","ModbusDesc":{"Addr","SizeBytes"}}]}).
 */
using System.Collections.Immutable;

namespace EditorModule.Messages.Commands;

public sealed class ImportTagsCommand
{
    public Guid SlaveDeviceComponentUId { get; init; }

    public Guid ConfiguratorDeviceComponentUId { get; init; }

    public ImmutableArray<string> ConfiguratorDeviceFileNames { get; init; } = ImmutableArray<string>.Empty;

    public string TagMap { get; init; } = string.Empty;
}
