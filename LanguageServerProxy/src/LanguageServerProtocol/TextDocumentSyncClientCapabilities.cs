/*
 * Declares which document sync notifications the client supports. Every flag is nullable, so a
 * flag that was never set can be told apart from false.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol;
internal sealed class TextDocumentSyncClientCapabilities
{
	[JsonInclude, JsonPropertyName("dynamicRegistration")]
	internal bool? DynamicRegistration{get;}

	[JsonInclude, JsonPropertyName("willSave")]
	internal bool? WillSave{get;}

	[JsonInclude, JsonPropertyName("willSaveWaitUntil")]
	internal bool? WillSaveWaitUntil{get;}

	/// <summary>
	/// The property is exposed as DisSave, but it is written under the JSON name didSave.
	/// </summary>
	[JsonInclude, JsonPropertyName("didSave")]
	internal bool? DisSave{get;}

	/// <summary>
	/// Every argument defaults to null, so callers pass only the flags they mean to set.
	/// </summary>
	public TextDocumentSyncClientCapabilities(bool? dynamicRegistration = default, bool? willSave = default, bool? willSaveWaitUntil = default, bool? disSave = default)
	{
		DynamicRegistration = dynamicRegistration;
		WillSave = willSave;
		WillSaveWaitUntil = willSaveWaitUntil;
		DisSave = disSave;
	}
}
