/*
 * The session of the library manager: the folder of the open project, set when the extension is
 * initialized for a project and cleared on reset. Empty while no project is open.
 */
namespace LibraryManager.Application.Services;

internal sealed class SessionContext : ISessionContext
{
    private volatile string _projectPath = string.Empty;

    public string ProjectPath => _projectPath;

    public void SetProject(string projectPath) => _projectPath = projectPath ?? string.Empty;

    public void Reset() => _projectPath = string.Empty;
}
