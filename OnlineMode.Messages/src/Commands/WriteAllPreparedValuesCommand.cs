/*
 * Asks the online-mode context to write every prepared variable value to the device; the reply is a WriteAllPreparedValuesResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Messages.Commands;

public class WriteAllPreparedValuesCommand(ReturnAddressHeader<WriteAllPreparedValuesResult> header) : Command<ReturnAddressHeader<WriteAllPreparedValuesResult>>(header);
