/*
 * Part of the stand-in for "fort", the build system and package manager (see Program.cs).
 * The libraries attached to a project, kept in the project folder's fort.json
 * ({"libraries":[{"name":..,"version":..}]}). The folder must hold a .galtenix project file.
 * Save writes a temporary file and moves it over the old one.
 */
using System.Text.Json;

namespace FortStandIn;

internal sealed record AttachedLibrary(string Name, string Version);

internal sealed class ProjectLibraries
{
    public const string StateFileName = "fort.json";

    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private ProjectLibraries(string projectPath, string projectName, List<AttachedLibrary> libraries)
    {
        ProjectPath = projectPath;
        ProjectName = projectName;
        Libraries = libraries;
    }

    public string ProjectPath { get; }

    public string ProjectName { get; }

    public List<AttachedLibrary> Libraries { get; }

    public static ProjectLibraries Load(string projectPath)
    {
        if (!Directory.Exists(projectPath)
            || Directory.EnumerateFiles(projectPath, "*.galtenix").FirstOrDefault() is not { } projectFile)
            throw new FortException($"no Galtenix project in {projectPath}");

        var stateFile = Path.Combine(projectPath, StateFileName);
        var libraries = File.Exists(stateFile)
            ? JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), JsonOptions)?.Libraries ?? new()
            : new List<AttachedLibrary>();

        return new ProjectLibraries(projectPath, Path.GetFileNameWithoutExtension(projectFile), libraries);
    }

    public AttachedLibrary? Find(string name) =>
        Libraries.FirstOrDefault(library => string.Equals(library.Name, name, StringComparison.OrdinalIgnoreCase));

    public void Save()
    {
        var stateFile = Path.Combine(ProjectPath, StateFileName);
        var temporaryFile = stateFile + ".tmp";
        File.WriteAllText(temporaryFile, JsonSerializer.Serialize(new State(Libraries), JsonOptions));
        File.Move(temporaryFile, stateFile, overwrite: true);
    }

    private sealed record State(List<AttachedLibrary> Libraries);
}
