/*
 * Asks the online-mode context to enter online debugging for one project revision; the reply is an
 * EnableOnlineModeResult sent to the header's channel.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class EnableOnlineModeCommand(ReturnAddressHeader<EnableOnlineModeResult> header, Guid projectUId, string projectRevision)
    : Command<ReturnAddressHeader<EnableOnlineModeResult>>(header)
{
    public Guid ProjectUId { get; } = projectUId;

    public string ProjectRevision { get; } = projectRevision;
}
