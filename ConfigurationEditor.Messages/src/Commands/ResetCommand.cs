/*
 * Asks the configuration editor to forget every device of the project (the project is closed or
 * another one is opened): device services stop, nothing stays in memory. Answered with a
 * ResetResult.
 */
using ConfigurationEditor.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace ConfigurationEditor.Messages.Commands;

public class ResetCommand(ReturnAddressHeader<ResetResult> header) : Command<ReturnAddressHeader<ResetResult>>(header);
