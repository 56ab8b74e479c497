/*
 * Part of the stand-in for "fort", the build system and package manager (see Program.cs).
 * The local registry as fort sees it: one folder per library with a package.json giving at least
 * its name and version, and "standard": true for the standard libraries that every project has.
 */
using System.Text.Json;

namespace FortStandIn;

internal sealed record RegistryLibrary(string Name, string Version, bool Standard);

internal static class Registry
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static IReadOnlyList<RegistryLibrary> Libraries(string registryPath)
    {
        if (!Directory.Exists(registryPath))
            throw new FortException($"no registry at {registryPath}");

        return Directory.EnumerateDirectories(registryPath)
            .Select(folder => Path.Combine(folder, "package.json"))
            .Where(File.Exists)
            .Select(file => JsonSerializer.Deserialize<Manifest>(File.ReadAllText(file), JsonOptions))
            .Where(manifest => !string.IsNullOrEmpty(manifest?.Name))
            .Select(manifest => new RegistryLibrary(manifest!.Name!, manifest.Version ?? "0.0.0", manifest.Standard))
            .OrderBy(library => library.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static RegistryLibrary? Find(string registryPath, string name) =>
        Libraries(registryPath).FirstOrDefault(library => string.Equals(library.Name, name, StringComparison.OrdinalIgnoreCase));

    private sealed record Manifest(string? Name, string? Version, bool Standard);
}
