/*
 * Primary constructor forwards the header straight to Command, whose type parameter pins replies
 * to InitResult.
 */
using LibraryManager.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace LibraryManager.Messages.Commands;

public class InitCommand(ReturnAddressHeader<InitResult> header) : Command<ReturnAddressHeader<InitResult>>(header);
