/*
 * Asks every editor plug-in to remove all its breakpoints; the header's type argument binds the
 * reply to RemoveAllBreakpointsResult.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;

namespace PluginsBridge.Messages.Commands;

public class RemoveAllBreakpointsCommand(ReturnAddressHeader<RemoveAllBreakpointsResult> header) : Command<ReturnAddressHeader<RemoveAllBreakpointsResult>>(header);
