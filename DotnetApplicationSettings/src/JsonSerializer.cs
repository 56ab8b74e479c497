/*
 * Reads and writes the settings file as one flat JSON object of string keys and string values,
 * indenting it on write.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace DotnetApplicationSettings;

internal sealed class JsonSerializer : IJsonSerializer
{
    private readonly JsonSerializerOptions _options = new() { WriteIndented = true };

    public async Task<ConcurrentDictionary<string, string>> Load(string filename)
    {
        var text = await File.ReadAllTextAsync(filename).ConfigureAwait(false);
        // An empty file, such as the one the builder creates, or a JSON null yields an empty
        // dictionary instead of a parse error.
        var result = string.IsNullOrEmpty(text)
            ? new ConcurrentDictionary<string, string>()
            : System.Text.Json.JsonSerializer.Deserialize<ConcurrentDictionary<string, string>>(text, _options) ??
              new ConcurrentDictionary<string, string>();
        return result;
    }

    public async Task Save(string filename, ConcurrentDictionary<string, string> dictionary)
    {
        var jsonText = System.Text.Json.JsonSerializer.Serialize(dictionary, _options);
        // The whole file is rewritten with the full dictionary on every save.
        await File.WriteAllTextAsync(filename, jsonText).ConfigureAwait(false);
    }
}
