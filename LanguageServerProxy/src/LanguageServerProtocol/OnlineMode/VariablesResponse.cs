/*
 * Flat list of value items. A reply without items leaves a default array, so check IsDefault
 * first.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class VariablesResponse
{
	[JsonInclude, JsonPropertyName("items")]
	internal ImmutableArray<ValueItem> Items {get;init;}
}
