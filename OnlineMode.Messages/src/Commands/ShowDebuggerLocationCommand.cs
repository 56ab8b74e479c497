/*
 * Asks the online-mode context to open the editor at the place where the debugger stopped; the reply is a ShowDebuggerLocationResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class ShowDebuggerLocationCommand(ReturnAddressHeader<ShowDebuggerLocationResult> header) : Command<ReturnAddressHeader<ShowDebuggerLocationResult>>(header);
