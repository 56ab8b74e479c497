/*
 * Command giving a component id and its new file paths; the project handler requires exactly one
 * path, whatever the kind of component.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Project.Commands;

public class ChangeComponentFilePaths : AggregateCommand
{
    public ChangeComponentFilePaths(Guid componentUId, FList<string> filePaths)
    {
        ComponentUId = componentUId;
        FilePaths = filePaths;
    }

    public Guid ComponentUId { get; }

    public FList<string> FilePaths { get; }
}
