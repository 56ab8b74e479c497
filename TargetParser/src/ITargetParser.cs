/*
 * Reads device target packages: lists the packages of the Targets folder beside the executable and
 * reads one package into a DeviceTargetDescription (metadata, modifications and components with
 * their connectors).
 */
namespace TargetParser;

public interface ITargetParser
{
    /// <summary>
    /// The folder the target packages are read from: Targets beside the executable.
    /// </summary>
    string TargetsFolder { get; }

    /// <summary>
    /// Full paths of the target packages (*.zip) of TargetsFolder, sorted by name; empty when the
    /// folder does not exist.
    /// </summary>
    IReadOnlyList<string> FindPackages();

    /// <summary>
    /// Reads the package packageFileName; a name that is not rooted is taken from TargetsFolder.
    /// A missing file, a file that is no zip, a package without hljtarget.json, invalid JSON or a
    /// description without Metadata.Id throws InvalidTargetPackageException.
    /// </summary>
    Task<DeviceTargetDescription> Parse(string packageFileName);
}
