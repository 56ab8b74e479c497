/*
 * Part of the stand-in for "fort", the build system and package manager (see Program.cs).
 * The package commands. list prints the project's libraries as JSON: the registry's standard
 * libraries (always there) and the attached ones, each with its version. attach takes a library
 * from the registry at its registry version; detach removes an attached library. Attaching a
 * library twice, attaching one the registry lacks, and detaching a standard or unattached library
 * are refused.
 */
using System.Text.Json;

namespace FortStandIn;

internal static class PackageCommands
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static int List(CommandLine commandLine)
    {
        var project = ProjectLibraries.Load(commandLine.ProjectPath);
        var standard = Registry.Libraries(CommandLine.RegistryPath)
            .Where(library => library.Standard)
            .Select(library => new ListedLibrary(library.Name, library.Version, true));
        var attached = project.Libraries.Select(library => new ListedLibrary(library.Name, library.Version, false));

        Console.Out.WriteLine(JsonSerializer.Serialize(new Listing(project.ProjectName, standard.Concat(attached).ToList()), JsonOptions));
        return 0;
    }

    public static int Attach(CommandLine commandLine)
    {
        var name = commandLine.Argument(0, "library name");
        var project = ProjectLibraries.Load(commandLine.ProjectPath);
        var library = Registry.Find(CommandLine.RegistryPath, name)
            ?? throw new FortException($"library '{name}' is not in the registry");
        if (library.Standard)
            throw new FortException($"'{library.Name}' is a standard library; every project has it");
        if (project.Find(library.Name) is not null)
            throw new FortException($"'{library.Name}' is already attached to {project.ProjectName}");

        project.Libraries.Add(new AttachedLibrary(library.Name, library.Version));
        project.Save();
        Console.Out.WriteLine($"attached {library.Name} {library.Version} to {project.ProjectName}");
        return 0;
    }

    public static int Detach(CommandLine commandLine)
    {
        var name = commandLine.Argument(0, "library name");
        var project = ProjectLibraries.Load(commandLine.ProjectPath);
        if (Registry.Find(CommandLine.RegistryPath, name) is { Standard: true } standard)
            throw new FortException($"'{standard.Name}' is a standard library and cannot be detached");
        var library = project.Find(name)
            ?? throw new FortException($"'{name}' is not attached to {project.ProjectName}");

        project.Libraries.Remove(library);
        project.Save();
        Console.Out.WriteLine($"detached {library.Name} from {project.ProjectName}");
        return 0;
    }

    private sealed record ListedLibrary(string Name, string Version, bool Standard);

    private sealed record Listing(string Project, List<ListedLibrary> Libraries);
}
