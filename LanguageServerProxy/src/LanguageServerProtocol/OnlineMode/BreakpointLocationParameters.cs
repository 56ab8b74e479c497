/*
 * Asks, within one debug session, where breakpoints may go in a document. The constructor takes
 * the session id, and the required document must come from an initializer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class BreakpointLocationParameters : SessionParameters
{
	[JsonInclude, JsonPropertyName("textDocument")]
	internal required TextDocumentIdentifier TextDocumentIdentifier{get;init;}
	internal BreakpointLocationParameters(int sessionId): base(sessionId)
	{
		
	}
}
