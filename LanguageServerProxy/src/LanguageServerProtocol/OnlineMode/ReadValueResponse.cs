/*
 * Reply to a value read. Its single item is required and has the same shape as list entries.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ReadValueResponse
{
	[JsonInclude, JsonPropertyName("item")]
	internal required ValueItem ValueItem {get;init;}
}
