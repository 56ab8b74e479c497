/*
 * Asks the suspended debugger to step over the current statement; the reply is a StepOverResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class StepOverCommand(ReturnAddressHeader<StepOverResult> header) : Command<ReturnAddressHeader<StepOverResult>>(header);
