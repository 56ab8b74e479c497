/*
 * Describes an inline document by name, type and kind. Type is written under the short JSON name
 * ty, and none of the three properties is required.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.PseudoDocument;

internal sealed class TextDocumentInlineOptions
{
	[JsonInclude, JsonPropertyName("name")]
	internal string Name {get;init;}

	[JsonInclude, JsonPropertyName("ty")]
	internal string Type {get;init;}

	[JsonInclude, JsonPropertyName("kind")]
	internal string Kind {get;init;}
}
