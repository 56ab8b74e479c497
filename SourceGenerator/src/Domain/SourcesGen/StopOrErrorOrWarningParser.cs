/*
 * Finds {#error code,text#}, {#warning code,text#} and {#stop#} tags in generated text. Each error
 * or warning is logged as a Message and its tag is cut out, and a stop tag throws. The regex runs
 * again from the start after every removal, so tags are handled in text order until none remain.
 */
using SourceGenerator.Domain.Logger;
using System.Text.RegularExpressions;

namespace SourceGenerator.Domain.SourcesGen;

public static partial class StopOrErrorOrWarningParser
{
	/// <summary>
	/// Паттерн для {#error num,message#} или {#warning num,message#} или {#stop#}
	/// </summary>
	[GeneratedRegex(@"\{\#(error [0-9]{0,4}\,[^#]+|warning [0-9]{0,4}\,[^#]+|stop)\#\}")]
	private static partial Regex StopOrErrorOrWarningTag();

	private static int LineFromPos(string input, int indexPosition)
	{
		int lineNumber = 1;
		for (int i = 0; i < indexPosition; i++)
		{
			if (input[i] == '\n')
			{
				lineNumber++;
			}
		}
		return lineNumber;
	}

	internal static string ApplyStopOrErrorOrWarning(string SourceFileName, string sourceText, string instanceName, ISourceGenLogger? logger, CancellationToken token = default)
	{
		if (string.IsNullOrEmpty(sourceText))
		{
			return sourceText;
		}
		int removedLines = 0;
		while (true)
		{
			token.ThrowIfCancellationRequested();
			var m = StopOrErrorOrWarningTag().Match(sourceText);
			if (!m.Success)
			{
				break;
			}
			var cap = m.Groups[0].Captures[0];
			//if error или warning
			if (!cap.Value.StartsWith("{#stop"))
			{
				// For {#warning 5,Check wiring#}, index0 is 9 and the comma is at 11. The code
				// slice is therefore " 5", which int.TryParse accepts (a blank slice gives code 0),
				// and Text is "Check wiring" without the closing #}.
				int index0 = cap.Value.StartsWith("{#error") ? "{#error".Length : "{#warning".Length;
				int index1 = cap.Value.IndexOf(',');
				int.TryParse(cap.Value[index0..index1], out int code);
				var serv = new Message()
				{	
					Code = code,
					Severity = index0 == "{#error".Length ? Severity.Error : Severity.Warning,
					Text = cap.Value[(index1 + 1)..(cap.Value.Length - 2)],
					InstanceName = instanceName,
					Category = Category.SourceGenerator,
				};
				if (logger is not null)
				{
					logger.Log(serv);
				}
			}
			else
			{
				// The line is counted in the current text plus the newlines of tags already removed,
				// and tag text may itself span newlines.
				throw new SourceGenerator.PublicComponents.Exceptions.FoundStopTagException(string.Format(Properties.Strings.StopCommandAtInstance, instanceName, SourceFileName + ":" + (LineFromPos(sourceText, m.Index) + removedLines)));
			}
			removedLines += LineFromPos(cap.Value, cap.Length) - 1;
			sourceText = sourceText.Remove(cap.Index, cap.Length);
		}
		return sourceText;
	}
}
