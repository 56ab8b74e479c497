/*
 * Finds target packages in the Targets folder beside the executable (through ITargetParser):
 * lists them, and resolves the package file name a project names.
 */
using FunctionalProgramming;
using ProjectTree.Application;
using TargetParser;

namespace ProjectTree.Infrastructure.Details.DeviceTarget;

internal sealed class FindTargetFilenamesService(ITargetParser parser) : IFindTargetsFilenamesService
{
    public IReadOnlyList<string> FindAll() => parser.FindPackages();

    public Option<string> Find(string targetFileName)
    {
        var fileName = Path.IsPathRooted(targetFileName)
            ? targetFileName
            : Path.Combine(parser.TargetsFolder, Path.GetFileName(targetFileName));
        return File.Exists(fileName) ? Prelude.Some(fileName) : Prelude.None;
    }
}
