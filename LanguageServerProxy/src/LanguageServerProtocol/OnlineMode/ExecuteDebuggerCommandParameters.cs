/*
 * Sends a debugger execution command within a session. It can be limited to one thread and can
 * list conditions that describe where execution suspends again.
 */
using System;
using System.Text.Json;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

[JsonConverter(typeof(JsonStringEnumConverter))]
internal enum SuspenseEvent 
{
	[JsonStringEnumMemberName("call")]
	Call,
	[JsonStringEnumMemberName("leave")]
	Leave,
	[JsonStringEnumMemberName("enter")]
	Enter
}
/// <summary>
/// A condition lists events and can narrow them to a document, a range or a frame. Narrowing fields
/// that are left unset stay null.
/// </summary>
internal sealed class SuspenseCondition
{
	[JsonInclude, JsonPropertyName("events")]
	internal ImmutableArray<SuspenseEvent> Events{get;init;}
	
	[JsonInclude, JsonPropertyName("document")]
	internal TextDocumentIdentifier? Identifier{get;init;}

	[JsonInclude, JsonPropertyName("range")]
	internal Range? Range{get;init;}

	[JsonInclude, JsonPropertyName("frameId")]
	internal int? FrameId{get;init;}
}

internal sealed class ExecuteDebuggerCommandParameters : SessionParameters
{
	/// <summary>
	/// A null thread id leaves out the threads property entirely instead of writing null.
	/// </summary>
	[JsonInclude, JsonPropertyName("threads"),JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	internal int? ThreadId{get;}
	
	/// <summary>
	/// A null value is likewise left out, while an empty array is still written, as [].
	/// </summary>
	[JsonInclude, JsonPropertyName("suspense"),JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	internal ImmutableArray<SuspenseCondition>? SuspenseConditions{get;}
	internal ExecuteDebuggerCommandParameters(int sessionId, int? threadId, ImmutableArray<SuspenseCondition>? suspenseConditions): base(sessionId)
	{
		ThreadId = threadId;
		SuspenseConditions = suspenseConditions;
	}
}
