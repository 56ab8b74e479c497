/*
 * The configuration editor's reply to ResetCommand: IsFailure is true when the reset failed.
 */
using MessageBus;

namespace ConfigurationEditor.Messages.CommandResults;

public sealed class ResetResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
