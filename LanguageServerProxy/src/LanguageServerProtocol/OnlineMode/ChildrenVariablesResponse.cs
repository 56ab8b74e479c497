/*
 * Returns a value's child items together with a nullable dynamic flag.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ChildrenVariablesResponse
{
	/// <summary>
	/// This property is not required, so a reply without items leaves a default array. Check
	/// IsDefault before enumerating it.
	/// </summary>
	[JsonInclude, JsonPropertyName("items")]
	internal ImmutableArray<ValueItem> Items {get;init;}
	[JsonInclude, JsonPropertyName("dynamic")]
	internal bool? Dynamic {get;init;}
}
