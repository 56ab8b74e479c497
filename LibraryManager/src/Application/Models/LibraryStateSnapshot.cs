/*
 * The library state of the open project at one moment: every library the registry offers (each
 * marked whether it is attached) and the libraries attached to the project.
 */
namespace LibraryManager.Application.Models;

public sealed class LibraryStateSnapshot
{
    public List<LibraryPackage> AllLibraries { get; init; } = new();

    public List<LibraryPackage> ConnectedLibraries { get; init; } = new();
}
