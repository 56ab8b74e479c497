/*
 * Asks the suspended debugger to step out of the current body; the reply is a StepOutResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class StepOutCommand(ReturnAddressHeader<StepOutResult> header) : Command<ReturnAddressHeader<StepOutResult>>(header);
