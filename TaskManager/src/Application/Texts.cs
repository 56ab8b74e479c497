/*
 * The texts the plug-in shows or reports: refusals of changes, verification problems, the error of
 * an invalid program link, and the status lines of its tabs.
 */
namespace TaskManager.Application;

/// <summary>
/// Constant strings; those holding {0} or {1} are composite-format templates that callers fill with
/// string.Format, so the placeholder numbers must match the argument order at each call.
/// </summary>
public static class Texts
{
    public const string NameIsEmpty = "The name of a task cannot be empty.";
    public const string NameAlreadyInUse = "The name \"{0}\" is already in use.";
    /// <summary>
    /// The services pass the task's Guid here, so the message shows the identifier rather than the
    /// task's name.
    /// </summary>
    public const string TaskNotFound = "The task {0} is not known to the task manager.";
    public const string TaskManagerNotFound = "The task manager {0} is not known.";
    public const string TaskAlreadyAdded = "The task {0} is already in the task manager.";
    public const string ProgramAlreadyLinked = "The program {0} is already linked to the task {1}.";
    /// <summary>
    /// {1} comes before {0}: the task is the second argument and the program the first.
    /// </summary>
    public const string ProgramLinkNotFound = "The task {1} has no link to the program {0}.";
    public const string ProgramNotFound = "The project has no program {0}.";
    public const string TooManyProgramLinks = "The task {0} can run at most {1} programs.";
    public const string InvalidPeriod = "The period must be a whole number of milliseconds from {0} to {1}.";
    public const string InvalidPriority = "The priority must be a whole number from {0} to {1}.";
    public const string InvalidKind = "The task type must be one of: {0}.";
    public const string InvalidProgramLinkTitle = "Invalid program link";
    public const string InvalidProgramLinkMessage = "The task {0} runs the program {1}, which the project does not have.";
    public const string NoTaskFile = "The task {0} has no file to be saved in: no project is open.";
    /// <summary>
    /// Returned by Sync when ProjectTreeClient gives None, which also covers no answer within its
    /// timeout.
    /// </summary>
    public const string NoProjectOpen = "No project is open.";
    /// <summary>
    /// Rollback fails with this when the task's stream holds no snapshot.
    /// </summary>
    public const string NothingSaved = "The task was never saved: there is no saved state to go back to.";
    public const string Loading = "Loading…";
    public const string Saved = "Saved.";
    public const string RolledBack = "The last saved state is back.";
    public const string NoProblems = "No problems found.";
    public const string Removed = "This task is no longer in the project.";
    /// <summary>
    /// The name given to a task manager that opening its tab finds missing from the repository.
    /// </summary>
    public const string TaskManagerTitle = "Task manager";
}
