/*
 * Log entry with init-only properties, filled by the tag parser and passed to ISourceGenLogger.
 */
namespace SourceGenerator.Domain.Logger;
public class Message
{
	public Category Category { get; init; }
	public string InstanceName { get; init; }
	public int Code { get; init; }
	public string Text { get; init; }
	public Severity Severity { get; init; }
}
