/*
 * Holds generated source text with its name-to-value define map. The parameterless constructor
 * gives empty text and an empty read-only map, never null.
 */
namespace SourceGenerator.Domain.SourcesGen;

public class SourcesAndDefines
{
	public string Contains { get; private set; }
	public IReadOnlyDictionary<string, string> Defines { get; private set; }
	public SourcesAndDefines(string Contains, IReadOnlyDictionary<string, string> Defines)
	{
		this.Contains = Contains;
		this.Defines = Defines;
	}
	public SourcesAndDefines()
	{
		Contains = string.Empty;
		Defines = new Dictionary<string, string>().AsReadOnly();
	}
}
