/*
 * Carries the session id that every request based on SessionParameters must send afterwards.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ConnectDebugSessionResponse
{
	[JsonInclude, JsonPropertyName("sessionId")]
	internal int SessionId{get;init;}

	/// <summary>
	/// What kept the server from connecting, for example an unreachable device; empty or absent
	/// when the session is usable.
	/// </summary>
	[JsonInclude, JsonPropertyName("failureSources")]
	internal System.Collections.Immutable.ImmutableArray<string>? FailureSources{get;init;}

	/// <summary>
	/// The failure sources joined by ", "; an empty string when there are none.
	/// </summary>
	internal string FailureSourcesToString() => FailureSources is { IsDefaultOrEmpty: false } sources ? string.Join(", ", sources) : string.Empty;
}
