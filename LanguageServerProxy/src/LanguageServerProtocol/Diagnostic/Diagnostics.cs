/*
 * A batch of diagnostics with an optional resultId. The required items field is a plain array
 * rather than an immutable one.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.Diagnostic;

internal sealed class Diagnostics
{
	[JsonInclude, JsonPropertyName("resultId")]
	internal string? ResultId {get;init;}

	[JsonInclude, JsonPropertyName("items")]
	internal required Diagnostic[] Messages {get;init;}
}
