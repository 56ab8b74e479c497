/*
 * Describes a thread by id and name, together with its top frame, a FrameInfo whose id
 * frame-specific requests can reuse.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class ThreadInfo
{
	[JsonInclude, JsonPropertyName("id")]
	internal int ThreadId {get;init;}

	[JsonInclude, JsonPropertyName("name")]
	internal string Name {get;init;}

	[JsonInclude, JsonPropertyName("topFrame")]
	internal FrameInfo TopFrame {get;init;}
}
