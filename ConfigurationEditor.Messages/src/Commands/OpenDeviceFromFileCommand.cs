/*
 * Asks the configuration editor to load the device component of that id (CorrelationId) from its
 * files.
 */
using System.Collections.Immutable;
using MessageBus;

namespace ConfigurationEditor.Messages.Commands;

public class OpenDeviceFromFileCommand : Command
{
    public Guid CorrelationId { get; init; }

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;
}
