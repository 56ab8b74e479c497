/*
 * Reads or writes the whole string dictionary of a settings file.
 */
using System.Collections.Concurrent;

namespace DotnetApplicationSettings;

internal interface IJsonSerializer
{
    Task<ConcurrentDictionary<string, string>> Load(string filename);
    Task Save(string filename, ConcurrentDictionary<string, string> dictionary);
}
