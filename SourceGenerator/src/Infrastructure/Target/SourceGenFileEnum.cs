/*
 * Kinds of files the library works with: ST header, ST source, JSON and template.
 */
namespace SourceGenerator.Infrastructure.Target;

/// <summary>
///  Энумератор файлов библиотеки
/// </summary>
public enum SourceGenFileEnum
{
	ST_HEADER,
	ST_SOURCE,
	JSON_SOURCE,
	TEMPLATE
}
