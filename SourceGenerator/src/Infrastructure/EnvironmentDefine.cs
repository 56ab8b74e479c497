/*
 * One environment define handed to the generator: a key and its value, such as target_ID or
 * dest_path. The generator turns the list into the %key% replacement table of the templates.
 */
namespace SourceGenerator.Infrastructure;

public class EnvironmentDefine
{
    public string Key { get; set; } = string.Empty;

    public string? Value { get; set; }
}
