/*
 * Identifies a document at one version. The constructor sets only Version, so callers must also
 * set the required Uri in an object initializer.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol;

internal sealed class VersionedTextDocumentIdentifier : TextDocumentIdentifier
{
	[JsonInclude, JsonPropertyName("version")]
	internal int Version {get;}

	internal VersionedTextDocumentIdentifier(int version):base()
	{
		Version = version;
	}
}
