/*
 * Asks the suspended debugger to step into the next call; the reply is a StepIntoResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class StepIntoCommand(ReturnAddressHeader<StepIntoResult> header) : Command<ReturnAddressHeader<StepIntoResult>>(header);
