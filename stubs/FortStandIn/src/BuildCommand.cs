/*
 * The build command of the stand-in, as ProjectTree's FortProxy calls it:
 *   fort build --sources DIR --output DIR [--project-id ID] [--revision N] [--name NAME]
 *              [--target ID] [--project DIR] [POU FILE]...
 * It is not a compiler: it checks the sources the source generator wrote (DIR must hold files)
 * and the programs' source files given as arguments (each must exist and hold more than
 * whitespace and comments), prints every error it finds as "error: ..." on stderr and then exits
 * with 1 without writing anything. Otherwise it writes into the output folder the files a device
 * application needs, a plain packaging of the sources:
 *   application.zip  the generated sources under sources/ and the program files under pou/
 *   project.json     {"ProjectID", "ProjectRevision", "ProjectName", "TargetID", "Application",
 *                    "Files": [{"Name", "Size", "Sha256"}], "Libraries": [{"Name", "Version"}]}
 *                    (the attached libraries of the project's fort.json; the device reads
 *                    ProjectID and ProjectRevision from it)
 * and prints what it wrote on stdout.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace FortStandIn;

internal static partial class BuildCommand
{
    public const string ApplicationFileName = "application.zip";
    public const string ManifestFileName = "project.json";

    public static int Build(CommandLine commandLine)
    {
        var sources = Path.GetFullPath(Option(commandLine, "sources"));
        var output = Path.GetFullPath(Option(commandLine, "output"));
        var pouFiles = commandLine.Arguments.Select(Path.GetFullPath).ToList();

        var errors = new List<string>();
        var sourceFiles = Directory.Exists(sources)
            ? Directory.GetFiles(sources, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal).ToList()
            : null;
        if (sourceFiles is null)
            errors.Add($"{sources}: the sources folder does not exist");
        else if (sourceFiles.Count == 0)
            errors.Add($"{sources}: no generated sources");

        foreach (var pouFile in pouFiles)
        {
            if (!File.Exists(pouFile))
                errors.Add($"{pouFile}: file not found");
            else if (IsEmptyProgram(File.ReadAllText(pouFile)))
                errors.Add($"{pouFile}: the program is empty");
        }

        var project = ProjectLibraries.Load(commandLine.ProjectPath);
        var name = commandLine.Options.GetValueOrDefault("name") ?? project.ProjectName;
        Console.Out.WriteLine($"fort build: {name}, {sourceFiles?.Count ?? 0} generated sources, {pouFiles.Count} program files");
        if (errors.Count > 0)
        {
            foreach (var error in errors)
                Console.Error.WriteLine($"error: {error}");
            Console.Error.WriteLine($"fort build: {errors.Count} error(s), nothing written");
            return 1;
        }

        var entries = sourceFiles!
            .Select(file => (Name: "sources/" + Path.GetRelativePath(sources, file).Replace('\\', '/'), File: file))
            .Concat(pouFiles.Select(file => (Name: "pou/" + PouEntryName(commandLine.ProjectPath, file), File: file)))
            .ToList();

        Directory.CreateDirectory(output);
        var files = new JsonArray();
        var applicationFile = Path.Combine(output, ApplicationFileName);
        using (var zip = ZipFile.Open(applicationFile, ZipArchiveMode.Create))
        {
            foreach (var (entryName, file) in entries)
            {
                var bytes = File.ReadAllBytes(file);
                using (var stream = zip.CreateEntry(entryName, CompressionLevel.Optimal).Open())
                    stream.Write(bytes);
                files.Add(new JsonObject
                {
                    ["Name"] = entryName,
                    ["Size"] = bytes.Length,
                    ["Sha256"] = Convert.ToHexStringLower(SHA256.HashData(bytes))
                });
            }
        }

        Console.Out.WriteLine($"fort build: wrote {ApplicationFileName} ({entries.Count} files, {new FileInfo(applicationFile).Length} bytes)");

        var manifest = new JsonObject
        {
            ["ProjectID"] = commandLine.Options.GetValueOrDefault("project-id", string.Empty).ToLowerInvariant(),
            ["ProjectRevision"] = commandLine.Options.GetValueOrDefault("revision", string.Empty),
            ["ProjectName"] = name,
            ["TargetID"] = commandLine.Options.GetValueOrDefault("target", string.Empty),
            ["Application"] = ApplicationFileName,
            ["Files"] = files,
            ["Libraries"] = new JsonArray(project.Libraries
                .Select(library => (JsonNode)new JsonObject { ["Name"] = library.Name, ["Version"] = library.Version })
                .ToArray())
        };
        File.WriteAllText(Path.Combine(output, ManifestFileName), manifest.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        Console.Out.WriteLine($"fort build: wrote {ManifestFileName}");
        Console.Out.WriteLine("fort build: succeeded");
        return 0;
    }

    private static string Option(CommandLine commandLine, string name) =>
        commandLine.Options.TryGetValue(name, out var value) && value.Length > 0
            ? value
            : throw new FortException($"build: missing --{name}");

    /// <summary>
    /// A program file with nothing but whitespace and comments ((* *), /* */ and //).
    /// </summary>
    private static bool IsEmptyProgram(string text) =>
        string.IsNullOrWhiteSpace(Comments().Replace(text, string.Empty));

    /// <summary>
    /// The program file's path under the project folder, or its name when it lies elsewhere.
    /// </summary>
    private static string PouEntryName(string projectPath, string file)
    {
        var relative = Path.GetRelativePath(projectPath, file);
        return relative.StartsWith("..", StringComparison.Ordinal) || Path.IsPathRooted(relative)
            ? Path.GetFileName(file)
            : relative.Replace('\\', '/');
    }

    [GeneratedRegex(@"\(\*.*?\*\)|/\*.*?\*/|//[^\n]*", RegexOptions.Singleline)]
    private static partial Regex Comments();
}
