/*
 * Operations for storing string settings and reading them back raw or parsed.
 */
namespace DotnetApplicationSettings;

public interface ISettingsProvider
{
    Task Save(string settingKey, string value);

    Task<string?> Load(string settingKey);

    Task<T?> LoadAs<T>(string settingKey, IFormatProvider? provider) where T : struct, IParsable<T>;
}
