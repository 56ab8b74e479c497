/*
 * Asks the main window to show a progress window with a title for a long operation; the operation
 * id is the key that CloseOperationProgressWindowCommand closes it by. No reply.
 */
using MessageBus;

namespace JalmenexGaltenix.Messages.Commands;

public class ShowOperationProgressWindowCommand(Guid operationId, string title) : Command
{
    public Guid OperationId { get; } = operationId;

    public string Title { get; } = title;
}
