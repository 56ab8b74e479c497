/*
 * Asks every editor plug-in to leave online mode; the header's type argument binds the reply to
 * the bridge's DisableOnlineModeResult.
 */
using MessageBus.MessageHeaders;
using MessageBus;
using PluginsBridge.Messages.CommandResults;

namespace PluginsBridge.Messages.Commands;

public class DisableOnlineModeCommand(ReturnAddressHeader<DisableOnlineModeResult> header) : Command<ReturnAddressHeader<DisableOnlineModeResult>>(header);
