/*
 * A configurator device of the project (a component of the configuration editor): its name and
 * its component file.
 */
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class ConfiguratorDeviceComponent : ProjectComponent
{
    public string Name { get; init; } = string.Empty;

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;
}
