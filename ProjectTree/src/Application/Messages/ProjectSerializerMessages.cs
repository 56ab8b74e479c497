/*
 * The messages of ProjectSerializer: write a project snapshot to a .galtenix file, read one back.
 * A failure goes to the error agent and then to OnFailure.
 */
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Messages;

public sealed class WriteProjectFile(ProjectSnapshot project, string fileName, Func<Unit, Task> onSuccess, Func<Task> onFailure)
    : Command<Unit>(onSuccess, onFailure)
{
    public ProjectSnapshot Project { get; } = project;
    public string FileName { get; } = fileName;
}

public sealed class ReadProjectFile(string fileName, Func<ProjectSnapshot, Task> onSuccess, Func<Task> onFailure)
    : Command<ProjectSnapshot>(onSuccess, onFailure)
{
    public string FileName { get; } = fileName;
}
