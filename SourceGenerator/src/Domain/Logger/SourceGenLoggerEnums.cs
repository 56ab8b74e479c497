/*
 * Severity and category values carried by each logged Message.
 */
namespace SourceGenerator.Domain.Logger;
public enum Severity
{
	Error,
	Warning
}
public enum Category
{
	SourceGenerator = 0
}
