using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain;

/// <summary>
/// Object that contains the PLC's reply to a login request
/// </summary>
public sealed class LoginResult
{
	/// <summary>
	/// Session ID
	/// </summary>
	[JsonPropertyName("id")]
	public required int Id { get; init; }

	/// <summary>
	/// Session inactivity timeout. The session will expire after a given number of seconds if the utility does not make a call that causes communication with the PLC.
	/// </summary>
	[JsonPropertyName("timeout")]
	public required int LogoutTimeout { get; init; }
}
