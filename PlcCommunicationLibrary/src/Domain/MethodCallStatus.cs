/*
 * Serves as one payload shape for method call replies. Every property is nullable and init-only,
 * so a reply fills the fields it carries and the rest stay null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using PlcCommunicationLibrary.Public.ServiceDebug;

namespace PlcCommunicationLibrary.Domain;

internal sealed class MethodCallStatus
{
	/// <summary>
	/// Without an attribute, each property binds only to a JSON key spelled exactly like its name
	/// under System.Text.Json's default options. Renaming a property therefore leaves it null.
	/// </summary>
	public string? result { get; init; }
	public int? file_size { get; init; }
	public int? chunk_size { get; init; }
	public string? value { get; init; }
	public string? binary { get; init; }
	public string? binary_0 { get; init; }
	public string? binary_1 { get; init; }
	public int? State { get; init; }
	public ProcessInfo? ProcessInformation { get; init; }
	public IReadOnlyCollection<DebugVariable>? Variables { get; init; }
	public int? BreakPointID { get; init; }
	public IReadOnlyCollection<BreakPointLocation>? PossibleBPplaces { get; init; }
	public long? LastRebootStatus { get; init; }
	public int? AutorunStatus { get; init; }
	public int? LastError { get; init; }
	public int? LastDebugStatus { get; init; }
	/// <summary>
	/// The reply key is event, which is a C# keyword. The property is named Events, so this
	/// attribute maps it.
	/// </summary>
	[JsonPropertyName("event")]
	public IEnumerable<string>? Events { get; init; }
	public string? TargetName { get; init; }
	public string? TargetVersion { get; init; }
	public string? DeviceID { get; init; }
	public string? SerialNumber { get; init; }
	public string? ProjectName { get; init; }
	public string? ProjectID { get; init; }
	public string? ProjectRevision { get; init; }
	public string? ProjectExtraInformation { get; init; }
	public string? TargetID { get; init; }
}
