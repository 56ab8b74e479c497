/*
 * Asks the editor plug-ins for all breakpoints they hold. The channel given to the constructor
 * is wrapped into the header the bridge replies through.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;

namespace PluginsBridge.Messages.Commands;

public class RequestBreakpointsCommand(IMessageChannel<RequestBreakpointsResult> channel)
    : Command<ReturnAddressHeader<RequestBreakpointsResult>>(new ReturnAddressHeader<RequestBreakpointsResult>(channel));
