/*
 * Values kept for the running session in memory, by (model id, key): the typed getters return
 * the stored value when it has that type (else null, or false for GetAsBool), Store replaces a
 * value, and Remove drops the values of one model id (null: all of them).
 */
using System.Collections.Concurrent;

namespace LibraryManager.Application.Services;

internal sealed class SessionStorageService : ISessionStorageService
{
    private readonly ConcurrentDictionary<(Guid ModelId, string Key), object> _values = new();

    public object? GetAsObject(Guid modelId, string valueKey) =>
        _values.TryGetValue((modelId, valueKey), out var value) ? value : null;

    public int? GetAsInt(Guid modelId, string valueKey) => GetAsObject(modelId, valueKey) as int?;

    public string? GetAsString(Guid modelId, string valueKey) => GetAsObject(modelId, valueKey) as string;

    public bool GetAsBool(Guid modelId, string valueKey) => GetAsObject(modelId, valueKey) is true;

    public void Store(Guid modelId, string valueKey, object value)
    {
        if (value is null)
            _values.TryRemove((modelId, valueKey), out _);
        else
            _values[(modelId, valueKey)] = value;
    }

    public void Remove(Guid? modelId)
    {
        if (modelId is not { } id)
        {
            _values.Clear();
            return;
        }

        foreach (var key in _values.Keys.Where(key => key.ModelId == id))
            _values.TryRemove(key, out _);
    }
}
