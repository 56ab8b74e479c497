/*
 * A set of binary files to copy into the generated output, keyed by their path under
 * WorkingDirectory. PrepareFillTasksAndProgramms replaces WorkingDirectory in each key by
 * generated/binarys, so the target's bin/logo.bin is written as generated/binarys/logo.bin.
 */
namespace SourceGenerator.Infrastructure.FileSystem;

internal sealed class BinaryFilesSet : List<KeyValuePair<string, byte[]>>
{
    /// <summary>
    /// Root of the keys of a set made from a target's binary content. It is not a real folder: the
    /// characters &lt; and &gt; cannot occur in a package entry name, so replacing the root never
    /// touches the rest of a key.
    /// </summary>
    internal const string TargetBinaryRoot = "<target-bin>";

    public required string WorkingDirectory { get; init; }

    /// <summary>
    /// One set holding every binary file of a target, keyed "&lt;target-bin&gt;/&lt;path in bin/&gt;".
    /// </summary>
    internal static BinaryFilesSet FromTarget(IReadOnlyDictionary<string, byte[]> binContent)
    {
        var set = new BinaryFilesSet { WorkingDirectory = TargetBinaryRoot };
        set.AddRange(binContent.Select(x => new KeyValuePair<string, byte[]>(TargetBinaryRoot + "/" + x.Key, x.Value)));
        return set;
    }
}
