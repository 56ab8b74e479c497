/*
 * Three nullable switches that choose where suspension applies: project code, library code or code
 * of unknown origin. SuspendOptions wraps this object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class BreakpointPlaces
{
	[JsonInclude, JsonPropertyName("project")]
	internal bool? Project{get;}

	[JsonInclude, JsonPropertyName("library")]
	internal bool? Library{get;}

	[JsonInclude, JsonPropertyName("unknown")]
	internal bool? Unknown{get;}
	internal BreakpointPlaces(bool? project, bool? library, bool? unknown)
	{
		Project = project;
		Library = library;
		Unknown = unknown;
	}
}
