/*
 * Asks every editor plug-in to drop the state of the current project. The channel given to the
 * constructor is wrapped into the header the bridge replies through.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;

namespace PluginsBridge.Messages.Commands;

public class ResetPluginsCommand(IMessageChannel<ResetPluginsResult> channel)
    : Command<ReturnAddressHeader<ResetPluginsResult>>(new ReturnAddressHeader<ResetPluginsResult>(channel));
