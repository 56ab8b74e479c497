/*
 * Opens a debug session for a URI and a device session id. The reply, ConnectDebugSessionResponse,
 * supplies the session id that later requests carry.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ConnectDebugSessionParameters
{
	[JsonInclude, JsonPropertyName("uri")]
	internal string Uri{get;}

	[JsonInclude, JsonPropertyName("deviceSessionId")]
	internal int DeviceSessionId{get;}
	internal ConnectDebugSessionParameters(string uri, int deviceSessionId)
	{
		Uri = uri;
		DeviceSessionId = deviceSessionId;	
	}

}
