/*
 * Serves one settings file to callers. The first Load or Save awaits the load task handed in by
 * the builder and caches the resulting dictionary. Each Save then updates that dictionary and
 * rewrites the whole file through the serializer.
 */
using System.Collections.Concurrent;

namespace DotnetApplicationSettings;

public class JsonSettingsProvider : ISettingsProvider
{
    private readonly string _fileName;
    private ConcurrentDictionary<string, string> _dictionary;
    /// <summary>
    /// The task was started before construction, and awaiting it again returns the same result, so
    /// the file is read at most once.
    /// </summary>
    private readonly Task<ConcurrentDictionary<string, string>> _loadFile;
    private readonly IJsonSerializer _jsonSerializer;

    internal JsonSettingsProvider(string fileName, Task<ConcurrentDictionary<string, string>> loadFile,
        IJsonSerializer jsonSerializer)
    {
        _fileName = fileName;
        _loadFile = loadFile;
        _jsonSerializer = jsonSerializer;
    }

    public async Task Save(string settingKey, string value)
    {
        _dictionary ??= await _loadFile.ConfigureAwait(false);
        _dictionary[settingKey] = value;
        await _jsonSerializer.Save(_fileName, _dictionary).ConfigureAwait(false);
    }

    public Task<string> Load(string settingKey) => LoadStringByKey(settingKey);

    public async Task<T?> LoadAs<T>(string settingKey, IFormatProvider? provider) where T : struct, IParsable<T>
    {
        var value = await LoadStringByKey(settingKey).ConfigureAwait(false);
        // A missing key gives a null string, which TryParse rejects, so missing and unparsable
        // values both come back as null.
        return T.TryParse(value, provider, out var result) ? result : null;
    }

    private async Task<string?> LoadStringByKey(string settingKey)
    {
        _dictionary ??= await _loadFile.ConfigureAwait(false);
        return _dictionary.GetValueOrDefault(settingKey);
    }
}
