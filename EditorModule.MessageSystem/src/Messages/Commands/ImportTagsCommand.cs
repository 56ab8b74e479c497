/*
 * Forwarded to the plug-in that edits a slave device: import into it the tags of a configurator
 * device, whose files (where its tag map is kept) are named.
 */
using System.Collections.Immutable;

namespace EditorModule.Messages.Commands;

public sealed class ImportTagsCommand
{
    public Guid SlaveDeviceComponentUId { get; init; }

    public Guid ConfiguratorDeviceComponentUId { get; init; }

    public ImmutableArray<string> ConfiguratorDeviceFileNames { get; init; } = ImmutableArray<string>.Empty;
}
