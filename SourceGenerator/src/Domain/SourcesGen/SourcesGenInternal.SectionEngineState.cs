/*
 * Members of the section-engine back end (PrepareFillTasksAndProgramms, .SectionEngine.cs): the parallel loops
 * it runs, the target's binary files it copies, and the list of source files it leaves behind for
 * SaveAllSources to return.
 */
using SourceGenerator.Infrastructure.FileSystem;
using SourceGenerator.PublicComponents;

namespace SourceGenerator.Domain.SourcesGen;

internal partial class SourcesGenInternal
{
    /// <summary>
    /// The files of the last PrepareFillTasksAndProgramms run; empty before the first one.
    /// </summary>
    internal IReadOnlyCollection<SourceFile> SourceFilesList { get; set; } = Array.Empty<SourceFile>();

    /// <summary>
    /// The binary content of the current target as one set (none without a target or binaries).
    /// </summary>
    internal IEnumerable<BinaryFilesSet> BinaryFiles =>
        Target?.BinContent is { Count: > 0 } binContent ? [BinaryFilesSet.FromTarget(binContent)] : [];

    /// <summary>
    /// Runs body for every item in parallel and completes when all are done; the first failure or
    /// a cancellation of token ends the loop with that exception.
    /// </summary>
    internal static async ValueTask ParallerForEach<T>(List<T> source, Func<T, CancellationToken, ValueTask> body, CancellationToken token)
    {
        await Parallel.ForEachAsync(source, token, body).ConfigureAwait(false);
    }

    /// <summary>
    /// As the list form, over the keys of the dictionary.
    /// </summary>
    internal static async ValueTask ParallerForEach<TValue>(IReadOnlyDictionary<string, TValue> source, Func<string, CancellationToken, ValueTask> body, CancellationToken token)
    {
        await Parallel.ForEachAsync(source.Keys, token, body).ConfigureAwait(false);
    }
}
