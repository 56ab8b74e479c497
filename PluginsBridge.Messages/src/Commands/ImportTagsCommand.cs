/*
 * Asks the plug-in named by PluginUrn (the editor of the slave device) to import the tags of a
 * configurator device into the slave device; the configurator device's files are where its tag
 * map is kept, and TagMap is that map as the configuration editor gives it (JSON,
 * {"Parameters":[{"Type","Name","AccessRights","Optional","ModbusDesc":{"Addr","SizeBytes"}}]}).
 * The reply is an ImportTagsResult sent to the channel. Sent by ProjectTree.
 */
using System.Collections.Immutable;
using MessageBus;
using MessageBus.MessageHeaders;
using PluginsBridge.Messages.CommandResults;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class ImportTagsCommand(IMessageChannel<ImportTagsResult> channel)
    : Command<ReturnAddressHeader<ImportTagsResult>>(new ReturnAddressHeader<ImportTagsResult>(channel))
{
    public Urn PluginUrn { get; init; }

    public Guid SlaveDeviceComponentUId { get; init; }

    public Guid ConfiguratorDeviceComponentUId { get; init; }

    public ImmutableArray<string> ConfiguratorDeviceFileNames { get; init; } = ImmutableArray<string>.Empty;

    public string TagMap { get; init; } = string.Empty;
}
