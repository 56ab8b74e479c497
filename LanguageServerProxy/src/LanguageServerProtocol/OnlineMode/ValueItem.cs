/*
 * One value as the server describes it. Identifier, hash and label are required, and every other
 * field is optional.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ValueItem
{
	[JsonInclude, JsonPropertyName("ident")]
	internal required ValueIdentifier ValueIdentifier {get;init;}

	/// <summary>
	/// Hash is required, so deserialising a reply that lacks it fails with an exception.
	/// </summary>
	[JsonInclude, JsonPropertyName("hash")]
	internal required string Hash {get;init;}

	[JsonInclude, JsonPropertyName("group")]
	internal string? Group {get;init;}

	[JsonInclude, JsonPropertyName("kind")]
	internal string? Kind {get;init;}

	[JsonInclude, JsonPropertyName("label")]
	internal required string Label {get;init;}

	[JsonInclude, JsonPropertyName("detail")]
	internal string? Detail {get;init;}

	[JsonInclude, JsonPropertyName("tags")]
	internal ImmutableArray<string>? Tags {get;init;}

	/// <summary>
	/// Children, Writable and Readable are typed as object, so deserialisation leaves them as raw
	/// JSON elements for callers to inspect.
	/// </summary>
	[JsonInclude, JsonPropertyName("children")]
	internal object? Children {get;init;}

	[JsonInclude, JsonPropertyName("writable")]
	internal object? Writable {get;init;}

	[JsonInclude, JsonPropertyName("readable")]
	internal object? Readable {get;init;}

	[JsonInclude, JsonPropertyName("value")]
	internal string? Value {get;init;}

	/// <summary>
	/// Read from fixedValue and kept separate from Value, the current reading.
	/// </summary>
	[JsonInclude, JsonPropertyName("fixedValue")]
	internal string? FixValue {get;init;}
}
