/*
 * What fort tells about the open project's packages ("fort list"): the project's name and the
 * libraries attached to it, the standard libraries included.
 */
namespace LibraryManager.Application.Models.Fort;

public sealed class PackageMetadata
{
    public string Project { get; init; } = string.Empty;

    public List<AttachedLibrary> Libraries { get; init; } = new();
}
