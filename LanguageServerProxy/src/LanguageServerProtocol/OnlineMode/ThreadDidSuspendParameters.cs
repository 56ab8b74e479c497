/*
 * Session message for a suspended thread. Thread is typed, but OtherThreads is object, so
 * deserialising leaves it as a raw JsonElement.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class ThreadDidSuspendParameters: SessionParameters
{
	[JsonInclude, JsonPropertyName("thread")]
	internal ThreadInfo Thread {get;init;}

	[JsonInclude, JsonPropertyName("otherThreads")]
	internal object OtherThreads {get;init;}
	public ThreadDidSuspendParameters(int sessionId): base(sessionId)
	{
		
	}
}
