/*
 * Picks how values are bound: Variable for ST and template files, Value for JSON sources.
 */
namespace SourceGenerator.PublicComponents;
public enum BindingType {
	/// <summary>
	/// Значения переменных и таблиц для ST кода, без парсинга. Для файлов ST_HEADER,ST_SOURCE,TEMPLATE
	/// </summary>
	Variable,
	/// <summary>
	/// Значения переменных и таблиц для Json кода, без парсинга. Для файлов JSON_SOURCE
	/// </summary>
	Value
}
