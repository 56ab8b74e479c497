/*
 * One library as the library manager shows it: the metadata of its registry entry, its README
 * text, whether it is a standard library (always attached, cannot be detached) and whether it is
 * attached to the open project.
 */
namespace LibraryManager.Application.Models;

public sealed record LibraryPackage
{
    public string Name { get; init; } = string.Empty;

    public string? Version { get; init; }

    public string? Description { get; init; }

    public List<string> Categories { get; init; } = new();

    public List<string> Keywords { get; init; } = new();

    public List<string> Authors { get; init; } = new();

    public string? License { get; init; }

    public string? Repository { get; init; }

    public string? Homepage { get; init; }

    public string? Documentation { get; init; }

    public string? ReadmeContent { get; init; }

    public bool IsStandardLibrary { get; init; }

    public bool IsConnected { get; init; }
}
