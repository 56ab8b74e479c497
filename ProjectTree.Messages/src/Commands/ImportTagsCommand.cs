/*
 * Asks ProjectTree to import the tags of a slave device into a configurator device; the reply is
 * an ImportTagsResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class ImportTagsCommand(
    ReturnAddressHeader<ImportTagsResult> header,
    Guid slaveDeviceComponentUId,
    Guid configuratorDeviceComponentUId,
    Urn pluginUrn) : Command<ReturnAddressHeader<ImportTagsResult>>(header)
{
    public Guid SlaveDeviceComponentUId { get; } = slaveDeviceComponentUId;

    public Guid ConfiguratorDeviceComponentUId { get; } = configuratorDeviceComponentUId;

    public Urn PluginUrn { get; } = pluginUrn;
}
