/*
 * Numeric codes for completion item kinds, tags, trigger kinds and insert text formats and modes.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol;


/// <summary>
/// Members start at 1, so default(CompletionItemKind), which is 0, matches no named kind. The same
/// holds for every enum in this file.
/// </summary>
internal enum CompletionItemKind
{
	Text = 1,
	Method = 2,
	Function = 3,
	Constructor = 4,
	Field = 5,
	Variable = 6,
	Class = 7,
	Interface = 8,
	Module = 9,
	Property = 10,
	Unit = 11,
	Value = 12,
	Enum = 13,
	Keyword = 14,
	Snippet = 15,
	Color = 16,
	File = 17,
	Reference = 18,
	Folder = 19,
	EnumMember = 20,
	Constant = 21,
	Struct = 22,
	Event = 23,
	Operator = 24,
	TypeParameter = 25,
}

internal enum CompletionItemTag
{
	Deprecated = 1,
}

internal enum CompletionTriggerKind
{
	Invoked = 1,
	TriggerCharacter = 2
}

internal enum InsertTextFormat
{
	PlainText = 1,
	Snippet = 2,
}

internal enum InsertTextMode
{
	[JsonPropertyName("asIs")]AsIs = 1,
	[JsonPropertyName("adjustIndentation")]AdjustIndentation = 2
}
