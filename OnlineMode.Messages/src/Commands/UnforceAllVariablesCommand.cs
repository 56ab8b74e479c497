/*
 * Asks the online-mode context to release every forced variable; it carries no data and gets no
 * reply.
 */
using MessageBus;

namespace OnlineMode.Messages.Commands;

public class UnforceAllVariablesCommand : Command;
