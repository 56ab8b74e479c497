/*
 * Reply to GetTagMapQuery: the device's tag map as JSON,
 * {"Parameters":[{"Type","Name","AccessRights","Optional","ModbusDesc":{"Addr","SizeBytes"}}]},
 * empty when the device has no parameter with access rights (e.g. its configuration was never
 * read); IsFailure when the device is not known and could not be loaded.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.Responses;

public sealed class TagMapResponse : Message
{
    public Guid ComponentUId { get; init; }

    public string TagMap { get; init; } = string.Empty;

    public bool IsFailure { get; init; }
}
