/*
 * Prepares a provider for one JSON file, and AddJsonFile must run before Build. An existing file
 * starts loading at once. A missing file is created, along with its folder, and the provider
 * starts from an empty dictionary.
 */
using System.Collections.Concurrent;

namespace DotnetApplicationSettings;

public sealed class SettingsProviderBuilder
{
    private readonly Action<Exception> _errorHandler;
    private readonly JsonSerializer _jsonSerializer;
    private string? _jsonFileName;
    private Task<ConcurrentDictionary<string, string>>? _loadDictionaryTask;

    public SettingsProviderBuilder(Action<Exception> errorHandler)
    {
        _errorHandler = errorHandler;
        _jsonSerializer = new JsonSerializer();
    }

    public SettingsProviderBuilder AddJsonFile(string filename)
    {
        if (File.Exists(filename))
        {
            // The read begins here, not in Build, and any exception it raises appears only when
            // the provider first awaits it.
            _loadDictionaryTask = _jsonSerializer.Load(filename);
            _jsonFileName = filename;
            return this;
        }

        try
        {
            var directoryName = Path.GetDirectoryName(filename) ?? throw new InvalidOperationException();
            if (directoryName.Length > 0 && !Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
            using var _ = File.Create(filename);
        }
        catch (Exception e)
        {
            // Creation errors go to the caller's handler instead of propagating, and the builder
            // still carries on with an empty dictionary.
            _errorHandler.Invoke(e);
        }

        _jsonFileName = filename;
        _loadDictionaryTask = Task.FromResult(new ConcurrentDictionary<string, string>());
        return this;
    }

    public ISettingsProvider Build()
    {
        // Build was called without a prior AddJsonFile.
        if (string.IsNullOrEmpty(_jsonFileName) || _loadDictionaryTask == null)
            throw new InvalidOperationException();
        return new JsonSettingsProvider(_jsonFileName, _loadDictionaryTask, _jsonSerializer);
    }
}
