/*
 * Carries a whole document to the server: its URI, language id, version number and full text. For
 * online mode it can also carry inline options from TextDocumentInlineOptions.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using LanguageServerProxy.LanguageServerProtocol.PseudoDocument;
namespace LanguageServerProxy.LanguageServerProtocol;

internal sealed class TextDocumentItem
{
	[JsonInclude, JsonPropertyName("uri")]
	internal string Uri {get;}
	
	[JsonInclude, JsonPropertyName("languageId")]
	internal string LanguageId {get;}
	
	[JsonInclude, JsonPropertyName("version")]
	internal int Version {get;}
	
	[JsonInclude, JsonPropertyName("text")]
	internal string Text {get;}

	[JsonInclude, JsonPropertyName("inlineOptions")]
	internal TextDocumentInlineOptions? InlineOptions {get;init;}

	/// <summary>
	/// Every argument is stored as given, without checks. InlineOptions stays null unless it is
	/// passed here or set later in an object initializer, which its init accessor allows.
	/// </summary>
	internal TextDocumentItem(string uri, int version, string text, string languageId, TextDocumentInlineOptions? inlineDocumentOptions = default)
	{
		Uri=uri;
		Version=version;
		Text=text;
		LanguageId=languageId;
		InlineOptions=inlineDocumentOptions;
	}

}
