/*
 * Asks the configuration editor for the tag map of a configurator device (ComponentUId): the
 * device's parameters a slave device can import as tags. FileNames (full paths) are the
 * component's files, read when the device is not loaded yet. The reply is a TagMapResponse sent to
 * the header's channel.
 */
using System.Collections.Immutable;
using ConfigurationEditor.Messages.Responses;
using MessageBus;
using MessageBus.MessageHeaders;

namespace ConfigurationEditor.Messages.Query;

public class GetTagMapQuery(ReturnAddressHeader<TagMapResponse> header) : Command<ReturnAddressHeader<TagMapResponse>>(header)
{
    public Guid ComponentUId { get; init; }

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;
}
