/*
 * Builds the generated source set in three phases that all add to one shared concurrent bag:
 * component sections first, then the target's source templates, then binary files. Component
 * sections that contain tags are expanded through ReplaceCodeSection, and only those whose key
 * names a code/components path become files. Template sources are expanded with the default task
 * name, then checked for leftover tags. Cancellation is checked after the first phase, and the bag
 * is copied into SourceFilesList only at the end.
 */
using System.Collections.Concurrent;
using SourceGenerator.Infrastructure.Target;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using SourceGenerator.AdditionsToOtherCLibraries;
using SourceGenerator.Domain.Parsing.AbstractSyntaxTree;
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.PublicComponents;
using SourceGenerator.Domain.Logger;
using System.Text.Json.Serialization;

namespace SourceGenerator.Domain.SourcesGen;

partial class SourcesGenInternal()
{
    /// <summary>
    /// JSON-mapped description of one variable link; required members must be set in the
    /// initializer, and CioId has no attribute, so it is serialized under its own name.
    /// </summary>
    internal class VariableLinkInfo
    {
        [JsonPropertyName("ChannelData")]
        public required ChannelData Channel_Data { get; init; }

        [JsonPropertyName("IdOfComponent")]
        public required string IdOfComponent { get; init; }

        [JsonPropertyName("InstanceId")]
        public required int InstanceId { get; init; }

        [JsonPropertyName("VarName")]
        public required string VarName { get; init; }

        [JsonPropertyName("instance_name")]
        public string InstanceName { get; init; }

        [JsonPropertyName("FromTask")]
        public required string FromTaskName { get; init; }

        [JsonPropertyName("BitNumber")]
        public int? Bitnumber { get; init; }

        [JsonPropertyName("Index")]
        public int? Index { get; init; }

        [JsonPropertyName("ParentID")]
        public int? ParentID { get; init; }

        public required int CioId { get; init; }
    }

    internal static readonly char[] anyOfArray = [' ', '@', '[', '%', '<'];

    private static readonly Dictionary<string, string> EmptyStringDictionry = new Dictionary<string, string>();
    /// <summary>
    /// Both sorted-section maps start as empty read-only dictionaries, so reading them never meets
    /// null.
    /// </summary>
    internal IReadOnlyDictionary<string, IEnumerable<string>> AscendedSortedSectionsDictionary = new Dictionary<string, IEnumerable<string>>().AsReadOnly();
    internal IReadOnlyDictionary<string, IEnumerable<string>> DescendedSortedSectionsDictionary = new Dictionary<string, IEnumerable<string>>().AsReadOnly();
    private async ValueTask PrepareFillTasksAndProgramms(List<Dictionary<string, string>> AllComponentsSectionsList, IReadOnlyDictionary<string, string>? enviroment, CancellationToken token)
    {
        var parallelListOfSources = new ConcurrentBag<SourceFile>();
        // Debug logging is on only when the environment holds DEBUG_SOURCE_GEN exactly equal to
        // "1"; a null environment leaves it off.
        bool debug = enviroment?.TryGetValue("DEBUG_SOURCE_GEN", out string? debugString) == true && debugString == "1";
        
        // Nothing in this method adds to this dictionary; only its read-only view is passed to
        // each template replacement.
        var actual_keys = new Dictionary<string, string>();
        await ParallerForEach(AllComponentsSectionsList, async (Dictionary<string, string> OneComponentSectionsList, CancellationToken token) =>
        {
            await Task.Run(() =>
            {
                string s_code = string.Empty;

                OneComponentSectionsList.TryGetValue("instance_name", out string? fname);
                // A null "name" falls back to a sentinel that never equals "task", so isTask_name
                // is true only for an explicit "task" value.
                var isTask_name = OneComponentSectionsList.TryGetValue("name", out var name) && (name ?? "::nonono") == "task";
                OneComponentSectionsList.TryGetValue("task_name", out string? task_name);
                foreach (var (one_key, one_value) in OneComponentSectionsList)
                {
                    if (debug)
                        Logger?.Log($" Save component {one_key}\n");
                    // Keys starting with "origin." and sync_input/sync_output sections are copied
                    // raw, as are values with no percent tag or section match.
                    if (!one_key.StartsWith("origin.") && !one_key.Contains("sync_input") && !one_key.Contains("sync_output")
                            && (RegExTagInPercent().Match(one_value).Success || SectionRegexp().Match(one_value).Success))
                    {
                        // IndexOf finds this dictionary's position in the shared list by
                        // reference, since Dictionary does not override Equals.
                        s_code = ReplaceCodeSection(task_name ?? "", fname, AllComponentsSectionsList.IndexOf(OneComponentSectionsList), "", isTask_name, one_key, one_value, 
                                      ref AllComponentsSectionsList, enviroment, Logger, token);
                        // Setting SkipCheckReplaced to "1" disables the leftover-tag check;
                        // otherwise only component code files are checked.
                        if ((enviroment?.TryGetValue("SkipCheckReplaced", out string? val) ?? false) && val == "1")
                            Logger?.Log("Skipped check replaced tags");
                        else if (one_key.Contains("code/components") || one_key.Contains("code\\components"))
                            CheckHasReplacedTags(one_key, s_code);
                    }
                    else
                        s_code = one_value;
                    
                    // Only keys with a code/components path, with either separator, are emitted as
                    // files; other sections are processed but dropped.
                    if (one_key.Contains("code/components") || one_key.Contains("code\\components"))
                    {
                        string theEndFile = one_key;
                        if (theEndFile.Contains("%path_to_file["))
                            theEndFile = ReplaceFilePath(one_key, TheDestPath, token);
                        // When two components yield the same final path, the file already in the
                        // bag is kept and later ones are ignored.
                        lock (parallelListOfSources)
                        if (!parallelListOfSources.Any(x => x.Name == theEndFile))
                        {
                            // GetBytes writes no preamble, so the true flag adds no BOM to the
                            // stored bytes.
                            parallelListOfSources.Add(new SourceFile(theEndFile, new UTF8Encoding(true).GetBytes(s_code)));
                            if (debug)
                                Logger?.Log($" add file:{one_key}");
                        }

                    }

                }
            }, token);

        }, token);

        // Stops before template processing if cancellation was requested during the component
        // phase.
        token.ThrowIfCancellationRequested();

        if (debug)
            Logger?.Log($"allocated {parallelListOfSources.Count} files of code");

        await ParallerForEach(Target.SourceCodes, async (s_code, token) =>
        {
            await Task.Run(() =>
            {
                string theEndFile;
                // Static and shared libraries skip ReplaceCodeSection but still pass through
                // ReplaceTemplate2Value and the tag check below.
                if (s_code.EndsWith(".a") || s_code.EndsWith(".so"))
                    theEndFile = Target.SourceCodes[s_code].Contains;
                else
                {
                    var s = enviroment?.ToDictionary() ?? new Dictionary<string, string>();
                    // Templates belong to no component, so they use the default task name and
                    // index -1.
                    theEndFile = ReplaceCodeSection(SourceGeneratorLeafVisitor.DefaultTaskName, "", -1, string.Empty, false, s_code, Target.SourceCodes[s_code].Contains, ref AllComponentsSectionsList,
                                                                    s, Logger, token);
                }
                var theDir = s_code;
                if (theDir.LastIndexOf(Path.DirectorySeparatorChar) != -1)
                    theDir = theDir.Substring(0, theDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                else
                    theDir = "";

                theEndFile = ReplaceTemplate2Value(theEndFile, actual_keys.AsReadOnly(), token);
                CheckHasReplacedTags(s_code, theEndFile);
                // Template output is stored under its source key with no duplicate check.
                parallelListOfSources.Add(new SourceFile(s_code, new UTF8Encoding(true).GetBytes(theEndFile)));
            }, token);

        }, token);

        foreach (var OneBinFile in BinaryFiles)
            await ParallerForEach(OneBinFile, async (bin_data, token) =>
            {
                await Task.Run(() =>
                {
                    // Keys already under "generated" are kept; otherwise the working directory is
                    // swapped, e.g. WorkingDirectory "/w" and key "/w/img.bin" give
                    // "generated/binarys/img.bin" on Linux.
                    if (bin_data.Key.StartsWith("generated"))
                        parallelListOfSources.Add(new SourceFile(bin_data.Key, bin_data.Value));
                    else parallelListOfSources.Add(new SourceFile(bin_data.Key.Replace(OneBinFile.WorkingDirectory, Path.Combine("generated", "binarys")), bin_data.Value));
                }, token);
            }, token);

        // ConcurrentBag has no defined order, so the list order can differ between runs.
        SourceFilesList = parallelListOfSources.ToList().AsReadOnly();
    }
}
