/*
 * Deserializes a login reply, with session data under result and any error code under error,
 * either of which may be null.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain;

//This class is for auxiliary purposes only. It is used to simplify the creation of the final `LoginResult` object.
internal sealed class InternalLoginResult
{
	[JsonPropertyName("result")]
	public LoginResult? result { get; set; }
	[JsonPropertyName("error")]
	public ErrorOfCall? Error { get; set; }
}
