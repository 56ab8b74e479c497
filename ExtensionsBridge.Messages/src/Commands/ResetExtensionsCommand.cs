/*
 * Asks the extensions bridge to reset every extension plug-in (as before another project is opened).
 * The sender passes the reply channel; the constructor wraps it into the header the handler reads.
 */
using ExtensionsBridge.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace ExtensionsBridge.Messages.Commands;

public class ResetExtensionsCommand(IMessageChannel<ResetExtensionsResult> channel)
    : Command<ReturnAddressHeader<ResetExtensionsResult>>(new ReturnAddressHeader<ResetExtensionsResult>(channel));
