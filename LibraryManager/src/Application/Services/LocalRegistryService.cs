/*
 * Reads the local library registry, <app>/Compiler/registry, the folder fort attaches libraries
 * from: one folder per library holding its metadata (package.json) and its README.md. A folder
 * without package.json, or with one that cannot be read, is left out. The list is sorted by name.
 */
using System.Text.Json;
using LibraryManager.Application.Models;

namespace LibraryManager.Application.Services;

internal sealed class LocalRegistryService : ILocalRegistryService
{
    private const string ManifestFileName = "package.json";
    private const string ReadmeFileName = "README.md";

    /// <summary>
    /// The Web defaults match property names case-insensitively and expect camelCase, so a manifest
    /// key "standard" fills Standard.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The path is recomputed on every access from the program's base folder, and RegistryExists
    /// checks the same path.
    /// </summary>
    public static string RegistryPath => Path.Combine(AppContext.BaseDirectory, "Compiler", "registry");

    public bool RegistryExists() => Directory.Exists(RegistryPath);

    public async Task<List<LibraryPackage>> GetAllLibrariesAsync(CancellationToken cancellationToken = default)
    {
        var libraries = new List<LibraryPackage>();
        // A missing registry yields an empty list, not an error, so the snapshot then holds only
        // the bare entries built from fort.
        if (!RegistryExists())
            return libraries;

        // Only the immediate subfolders are read, in file-system order; the sort at the end fixes
        // the order.
        foreach (var folder in Directory.EnumerateDirectories(RegistryPath))
        {
            // Cancellation is checked between folders, and a cancelled token throws
            // OperationCanceledException to the caller.
            cancellationToken.ThrowIfCancellationRequested();
            if (await ReadLibrary(folder, cancellationToken) is { } library)
                libraries.Add(library);
        }

        return libraries.OrderBy(library => library.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static async Task<LibraryPackage?> ReadLibrary(string folder, CancellationToken cancellationToken)
    {
        var manifestFileName = Path.Combine(folder, ManifestFileName);
        if (!File.Exists(manifestFileName))
            return null;

        Manifest? manifest;
        try
        {
            // A JsonException (malformed JSON or a value of the wrong type) leaves this folder
            // out; other exceptions are not caught here.
            await using var stream = File.OpenRead(manifestFileName);
            manifest = await JsonSerializer.DeserializeAsync<Manifest>(stream, JsonOptions, cancellationToken);
        }
        catch (JsonException)
        {
            return null;
        }

        // A manifest holding just the JSON literal null deserializes to null and is left out.
        if (manifest is null)
            return null;

        var readmeFileName = Path.Combine(folder, ReadmeFileName);
        // A missing or empty manifest name falls back to the folder name: registry/math with
        // {"version":"1.0"} gives Name "math". Missing lists become empty lists, and a missing
        // README gives a null ReadmeContent.
        return new LibraryPackage
        {
            Name = string.IsNullOrEmpty(manifest.Name) ? Path.GetFileName(folder) : manifest.Name,
            Version = manifest.Version,
            Description = manifest.Description,
            Categories = manifest.Categories ?? new(),
            Keywords = manifest.Keywords ?? new(),
            Authors = manifest.Authors ?? new(),
            License = manifest.License,
            Repository = manifest.Repository,
            Homepage = manifest.Homepage,
            Documentation = manifest.Documentation,
            ReadmeContent = File.Exists(readmeFileName) ? await File.ReadAllTextAsync(readmeFileName, cancellationToken) : null,
            IsStandardLibrary = manifest.Standard
        };
    }

    /// <summary>
    /// The package.json of a registry entry.
    /// </summary>
    private sealed class Manifest
    {
        public string? Name { get; init; }
        public string? Version { get; init; }
        public string? Description { get; init; }
        public List<string>? Categories { get; init; }
        public List<string>? Keywords { get; init; }
        public List<string>? Authors { get; init; }
        public string? License { get; init; }
        public string? Repository { get; init; }
        public string? Homepage { get; init; }
        public string? Documentation { get; init; }
        /// <summary>
        /// Absent from the manifest means false, so a library counts as standard only when the
        /// manifest says so.
        /// </summary>
        public bool Standard { get; init; }
    }
}
