/*
 * A library attached to the project, as fort lists it: its name, the version that was attached,
 * and whether it is a standard library.
 */
namespace LibraryManager.Application.Models.Fort;

public sealed class AttachedLibrary
{
    public string Name { get; init; } = string.Empty;

    public string? Version { get; init; }

    public bool Standard { get; init; }
}
