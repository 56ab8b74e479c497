/*
 * Loads a device target package into the shared SourcesGenInternal instance, then turns a project
 * node tree plus environment defines into source files. SetCurrentDeviceTarget must run before
 * MakeSources, because MakeSources compares target_ID with the loaded target and reads its minimal
 * firmware version. MakeSources builds the full tree, adds the defaults it derives, checks the
 * mandatory keys, applies the length rules and hands everything to the internal generator.
 * MakeAndSaveSources calls MakeSources and writes each file to disk in parallel.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using SourceGenerator.PublicComponents;
using SourceGenerator.PublicComponents.Exceptions;
using SourceGenerator.Domain.Logger;
using SourceGenerator.Domain.SourcesGen;
using SourceGenerator.Infrastructure;
using SourceGenerator.Infrastructure.Project;
using SourceGenerator.Infrastructure.Target;
using System;
using SourceGenerator.Properties;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SourceGenerator
{
    public sealed partial class SourceGeneratorLibrary : ISourceGeneratorLibrary
    {
        /// <summary>
        /// Holds the logger and the current target, so a target set by one call is used by every
        /// later MakeSources call.
        /// </summary>
        private readonly SourcesGenInternal _internalCodeGen;
        public SourceGeneratorLibrary(ISourceGenLogger logger)
        {
            _internalCodeGen = new SourcesGenInternal() { Logger = logger };

        }


        /// <summary>
        /// The target is stored before CheckCorrectTarget runs, so the check works on the stored
        /// value, and the field already holds it if the check throws.
        /// </summary>
        public async Task SetCurrentDeviceTarget(string fileName)
        {

            _internalCodeGen.Target = await TargetServices.LoadTargetFromZip(fileName, _internalCodeGen.Logger).ConfigureAwait(true);
            _internalCodeGen.CheckCorrectTarget();
        }

        /// <summary>
        /// Logs the tree depth first, indenting each level by one more space: the root at level 0
        /// has no indent and its children have one space. Nodes that are not
        /// ProjectNodeInternalInstanced log an indent with no name and have no children to visit.
        /// </summary>
        private void ShowNodeWithSubNodes(int currentLevel, ProjectNodeInternal node)
        {
            string CurLev = "";
            for (int cnt = 0; cnt < currentLevel; cnt++)
            {
                CurLev += " ";
            }

            _internalCodeGen?.Logger?.Log($"{CurLev}{((node is ProjectNodeInternalInstanced tmp) ? tmp.InstanceName : "")}");

            var tmp_node2 = (node as ProjectNodeInternalInstanced)?.Nodes ?? Array.Empty<ProjectNodeInternal>();
            foreach (ProjectNodeInternal OneNode in tmp_node2)
            {
                ShowNodeWithSubNodes(currentLevel + 1, OneNode);
            }
        }

        /// <summary>
        /// Matches 1-2 digits, a dot, 1-2 digits, a dot and four digits. The pattern is not
        /// anchored, so a longer string such as "0.0.0000.0000" also matches.
        /// </summary>
        [GeneratedRegex(@"\d{1,2}\.\d{1,2}\.\d{4,4}")]
        private static partial Regex IsFirmwareVersion();

        /// <summary>
        /// Pads the second group to two digits when it has only one, then drops every dot and
        /// parses the result as a number. "1.2.0345": first dot at 1, second at 3, gap 2 &lt; 3, so
        /// it becomes "1.02.0345", then 1020345. "12.34.5678" has gap 3, stays as is, and gives
        /// 12345678. The default "0.0.0000.0000" gives "0". The first group is never padded. Input
        /// that does not match throws SourceGeneratorException.
        /// </summary>
        internal static string FirmwareString2Integer(string FirmwareVers)
        {
            if (IsFirmwareVersion().IsMatch(FirmwareVers))
            {
                int idx = FirmwareVers.IndexOf('.');
                string minor_major_rev = FirmwareVers.IndexOf('.', idx + 1) - idx < 3 ? FirmwareVers.Insert(idx + 1, "0") : FirmwareVers;
                Int64 result = Convert.ToInt64(minor_major_rev.Replace(".", string.Empty));

                return result.ToString();
            }

            throw new SourceGeneratorException(string.Format(SourceGenerator.Properties.Strings.WrongMinFirmwareVersionFormat, FirmwareVers));
        }



        public IEnumerable<SourceFile> MakeSources(IEnumerable<ProjectNodeContainer> projectLeafs, IEnumerable<EnvironmentDefine> environmentDefines, CancellationToken token = default)
        {
            // Pins the thread culture to the process default, or to en-US when none is set, so
            // culture-dependent formatting during generation does not depend on the calling
            // thread.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture ?? new CultureInfo("en-US");
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture ?? new CultureInfo("en-US");

            // A null generator or a null tree throws a plain Exception, not
            // SourceGeneratorException.
            var _tree = _internalCodeGen?.PrepareFullTreeBasedOnTarget(projectLeafs)
               ?? throw new Exception("Got empty project");

            var firstNode = _tree;

            // The tree is dumped only when a "debug" key holds exactly "1".
            if (environmentDefines?.Any(x => x.Key == "debug" && x.Value == "1") == true)
            {
                var currentLevel = 0;
                ShowNodeWithSubNodes(currentLevel, firstNode);
            }



            // Works on a copy, so the defaults added below never change the caller's sequence.
            var modifEnvironmentData = environmentDefines?.ToList() ?? [];
            // With no dest_path given, the folder of the executing assembly is used. This keeps
            // the mandatory dest_path check below from failing.
            if (!modifEnvironmentData.Any(x => x.Key == "dest_path"))
            {
                var executingAssemblyLocation = Assembly.GetExecutingAssembly().Location;
                modifEnvironmentData.Add(new EnvironmentDefine() { Key = "dest_path", Value = Path.GetDirectoryName(executingAssemblyLocation) ?? "" });

            }

            // Both firmware keys are always appended, so a caller who also supplies one of them
            // creates a duplicate key. ToDictionary in CheckEnvironmentDefinesByRules then throws
            // ArgumentException.
            modifEnvironmentData.Add(new() { Key = "MinimalFirmwareVersion", Value = _internalCodeGen?.Target?.Metadata?.MinimalFirmwareVersion ?? "0.0.0000.0000" });

            modifEnvironmentData.Add(new() { Key = "MinimalFirmwareVersionInt", Value = FirmwareString2Integer(_internalCodeGen?.Target?.Metadata?.MinimalFirmwareVersion ?? "0.0.0000.0000") });

            string[] MandatoryDefines = { "target_version", "target_ID", "project_ID", "project_rev", "dest_path" };
            foreach (var OneKey in MandatoryDefines)
            {
                // Only the first entry with the key counts, and a null Value counts as missing and
                // throws.
                var FindVar = modifEnvironmentData.Where(x => x.Key == OneKey)?.FirstOrDefault()?.Value ?? throw new SourceGeneratorException(string.Format(SourceGenerator.Properties.Strings.MustDefineEnviromentVariable, OneKey));

                if (OneKey == "target_ID")
                {
                    // With no target loaded, the left side is null and never equals the found
                    // value, so this always throws.
                    if (_internalCodeGen?.Target?.Metadata.Id != FindVar)
                        throw new SourceGeneratorException(String.Format(Strings.NotEqToTarget, OneKey, FindVar));
                }
            }
            // The root is wrapped in a one-item read-only collection. A null result from the
            // generator becomes an empty sequence.
            var resSourceFiles = _internalCodeGen?.MakeSources(new Collection<ProjectNodeInternal>{ firstNode }.AsReadOnly(), CheckEnvironmentDefinesByRules(modifEnvironmentData.AsEnumerable()), token);
            return resSourceFiles ?? [];
        }

        /// <summary>
        /// Check environment defines and modify it if it is needed
        /// </summary>
        /// <param name="environmentDefines"></param>
        /// <returns>environmentDefines after modification</returns>
        /// <exception cref="SourceGeneratorException"> Throw this exception if required environment variable was not founded</exception>
        private static ReadOnlyDictionary<string, string> CheckEnvironmentDefinesByRules(IEnumerable<EnvironmentDefine> environmentDefines)
        {
            var resDefines = environmentDefines.ToDictionary(x => x.Key, x => x.Value);

            // Maps each key to a maximum length and a mode. R and U are optional and cut to that
            // many characters. H is required and rejected when its ASCII byte count exceeds the
            // limit. Keys not in this table pass through unchanged.
            var DefinesAndSizes = new Dictionary<string, KeyValuePair<int, char>>()
            {
                {"target_name", new KeyValuePair<int, char>(32, 'R') },
                {"target_version", new KeyValuePair<int, char>(32, 'H') },
                {"target_ID", new KeyValuePair<int, char>(36, 'H') },
                {"project_name", new KeyValuePair<int, char>(32, 'R') },
                {"project_ID", new KeyValuePair<int, char>(36, 'H') },
                {"project_ext", new KeyValuePair<int, char>(128, 'U') },
                {"project_rev", new KeyValuePair<int, char>(64, 'H') },
            };

            var charset = Encoding.ASCII;

            foreach (var oneKey in DefinesAndSizes.Keys)
            {
                if (DefinesAndSizes[oneKey].Value == 'R')
                {
                    // автоматически обрезаем строку до нужной длинны
                    if (resDefines.TryGetValue(oneKey, out var foundData))
                        resDefines[oneKey] = (foundData ?? "")[..int.Min(DefinesAndSizes[oneKey].Key, (foundData ?? "").Length)];
                }
                else
                {
                    if (DefinesAndSizes[oneKey].Value == 'H')
                    {
                        // это обязательные параметры
                        if (!resDefines.TryGetValue(oneKey, out var foundData))
                            throw new SourceGeneratorException(string.Format(Strings.NotFoundRequredEnvKey, oneKey));
                        // проверка на корректность длинны
                        var asciiTest = charset.GetBytes(foundData ?? "");

                        // A 37-byte target_ID throws. A 36-byte one passes unchanged, since H
                        // values are never trimmed.
                        if (asciiTest.Length > DefinesAndSizes[oneKey].Key)
                            throw new SourceGeneratorException(string.Format(Strings.WrongEnvKeyLength, oneKey, "<=" + DefinesAndSizes[oneKey].Key.ToString()));
                    }
                    else
                    {
                        //автоматически обрезаем строку до нужной длинны k.Value == 'U'
                        if ((DefinesAndSizes[oneKey].Value == 'U') && (resDefines.TryGetValue(oneKey, out var foundData)))
                        {
                            resDefines[oneKey] = (foundData ?? "")[..int.Min(DefinesAndSizes[oneKey].Key, (foundData ?? "").Length)];
                        }
                    }
                }
            }
            return resDefines.AsReadOnly();
        }

        /// <summary>
        /// used in unit tests
        /// </summary>
        /// <param name="new_target"></param>
        internal void SetCurrentDeviceTargetInternal(TargetTemplate? new_target)
        {
            // Null throws WrongTargetException before anything is stored. Otherwise the same check
            // runs as for a target loaded from a zip.
            _internalCodeGen.Target = new_target ?? throw new WrongTargetException(Strings.GotTheNullTarget);
            _internalCodeGen.CheckCorrectTarget();
        }

        public void MakeAndSaveSources(IEnumerable<ProjectNodeContainer> projectNodes, IEnumerable<EnvironmentDefine> environmentDefines, string DestinationDirectory, bool OverwriteFiles, CancellationToken token = default)
        {
            // Generation and every define check finish before any directory is created, so invalid
            // input leaves the disk untouched.
            var Sources2Write = MakeSources(projectNodes, environmentDefines.AsEnumerable(), token);

            if (!Directory.Exists(DestinationDirectory))
                Directory.CreateDirectory(DestinationDirectory);

            // Wait blocks until all writes finish. Exceptions from the body arrive wrapped in
            // AggregateException, and cancelling token aborts the wait with
            // OperationCanceledException.
            Parallel.ForEachAsync(Sources2Write, token, async (SourceFile OneSourceFile, CancellationToken _token) =>
            {
                // Source names use '/' as the separator. Converting it lets "a/b.c" land in a
                // subfolder a, which is created on the next lines.
                string fullFileName = Path.Combine(DestinationDirectory, OneSourceFile.Name.Replace('/', Path.DirectorySeparatorChar));
                string pathName = Path.GetDirectoryName(fullFileName) ?? throw new SourceGeneratorException(string.Format(Strings.WrongFilePath, fullFileName));

                if (!Directory.Exists(pathName))
                    Directory.CreateDirectory(pathName);

                // The condition reduces to: write when the file is missing or when OverwriteFiles
                // is true. Existing files are otherwise left as they are.
                if ((File.Exists(fullFileName) & OverwriteFiles) || !File.Exists(fullFileName))
                    await File.WriteAllBytesAsync(fullFileName, OneSourceFile.Source, _token);
            }).Wait(token);
        }
    }
}
