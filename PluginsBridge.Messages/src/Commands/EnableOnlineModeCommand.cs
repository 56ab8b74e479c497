/*
 * Asks every editor plug-in to enter online mode for an online session, offering the places where
 * breakpoints can be set. The channel given to the constructor is wrapped into the header the
 * bridge replies through.
 */
using System.Collections.Immutable;
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;

namespace PluginsBridge.Messages.Commands;

public class EnableOnlineModeCommand(
    IMessageChannel<EnableOnlineModeResult> channel,
    ImmutableArray<PossibleBreakpoint> possibleBreakpoints,
    int sessionId)
    : Command<ReturnAddressHeader<EnableOnlineModeResult>>(new ReturnAddressHeader<EnableOnlineModeResult>(channel))
{
    public ImmutableArray<PossibleBreakpoint> PossibleBreakpoints { get; } = possibleBreakpoints;

    public int SessionId { get; } = sessionId;
}
