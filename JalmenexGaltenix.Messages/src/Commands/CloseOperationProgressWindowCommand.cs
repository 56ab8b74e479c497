/*
 * Asks the main window to close the progress window shown for that operation id. No reply.
 */
using MessageBus;

namespace JalmenexGaltenix.Messages.Commands;

public class CloseOperationProgressWindowCommand(Guid operationId) : Command
{
    public Guid OperationId { get; } = operationId;
}
