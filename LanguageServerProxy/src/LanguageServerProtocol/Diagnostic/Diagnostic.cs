/*
 * One problem report over a range, with a severity, an optional code and a required message, plus
 * the severity scale it uses.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;

namespace LanguageServerProxy.LanguageServerProtocol.Diagnostic;

/// <summary>
/// Values 1 to 4 run from most to least severe. No member is 0, so a zero severity matches no named
/// value.
/// </summary>
internal enum DiagnosticSeverity
{
	Error = 1,
	Warning = 2,
	Information = 3,
	Hint = 4,
}

internal sealed class Diagnostic
{

	/**
	 * The range at which the message applies.
	 */
	[JsonInclude, JsonPropertyName("range")]
	internal required Range Range {get;init;}

	/**
		* The diagnostic's severity. Can be omitted. If omitted it is up to the
		* client to interpret diagnostics as error, warning, info or hint.
		*/
	[JsonInclude, JsonPropertyName("severity")]
	internal DiagnosticSeverity? Severity {get;init;}

	/**
		* The diagnostic's code, which usually appear in the user interface.
		* https://microsoft.github.io/language-server-protocol/specifications/lsp/3.17/specification/#diagnosticRelatedInformation
		*/
	[JsonInclude, JsonPropertyName("code")]
	internal string? Code {get;init;}

	/**
		* The diagnostic's message. It usually appears in the user interface
		*/
	[JsonInclude, JsonPropertyName("message")]
	internal required string Message {get;init;}
}
