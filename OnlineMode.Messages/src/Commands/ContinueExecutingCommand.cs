/*
 * Asks the suspended debugger to resume execution; the reply is a ContinueExecutingResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class ContinueExecutingCommand(ReturnAddressHeader<ContinueExecutingResult> header) : Command<ReturnAddressHeader<ContinueExecutingResult>>(header);
