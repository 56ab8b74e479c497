/*
 * Requests the child items of one value within a session.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;
/*
If a value has children items, they could be requested by their parent value.

value.children
Params:

ident: Value identifier.

groups: If variable has groups of children, like methods enclosed, send here group's names as array.

frameId: Optional frameId for additional requests coherency and reliability.
*/

internal sealed class ValueChildrenParameters : SessionParameters
{
	[JsonInclude, JsonPropertyName("ident")]
	internal ValueIdentifier ValueIdentifier{get;}

	[JsonInclude, JsonPropertyName("groups")]
	internal ImmutableArray<string>? Groups{get;}

	[JsonInclude, JsonPropertyName("frameId")]
	internal int? FrameId{get;}

	/// <summary>
	/// Groups and frameId may both be null. A null Groups and an empty array serialise differently,
	/// as null and as [], so choose between them deliberately.
	/// </summary>
	internal ValueChildrenParameters(int sessionId, ValueIdentifier valueIdentifier, ImmutableArray<string>? groups, int? frameId) : base(sessionId)
	{
		this.ValueIdentifier = valueIdentifier;
		Groups = groups;
		FrameId = frameId;
	}

}
