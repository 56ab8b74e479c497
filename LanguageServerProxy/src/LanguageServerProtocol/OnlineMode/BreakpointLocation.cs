/*
 * One place where the server allows a breakpoint, given as a source range and a type string. Both
 * are required when the object is built or read.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class BreakpointLocation
{
	[JsonInclude, JsonPropertyName("range")]
	internal required Range Range {get;init;}

	[JsonInclude, JsonPropertyName("type")]
	internal required string Type {get;init;}
}
