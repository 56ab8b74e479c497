/*
 * The IEC 61131-3 names the editor checks: the elementary types a component variable may have,
 * identifiers (a letter or '_' first, then letters, digits and '_', no "__", compared without
 * case) and variable references (identifiers joined by '.', e.g. "Program1.speed").
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;

namespace StandardComponentEditor.Application.Domain;

public static partial class IecTypes
{
    public static readonly ImmutableArray<string> VariableTypes =
    [
        "BOOL", "SINT", "INT", "DINT", "LINT", "USINT", "UINT", "UDINT", "ULINT",
        "BYTE", "WORD", "DWORD", "LWORD", "REAL", "LREAL", "TIME", "STRING"
    ];

    public static bool IsVariableType(string typeName) =>
        VariableTypes.Contains(typeName, StringComparer.OrdinalIgnoreCase);

    public static bool IsIdentifier(string text) => Identifier().IsMatch(text) && !text.Contains("__");

    public static bool IsVariableReference(string text) => text.Split('.').All(IsIdentifier);

    [GeneratedRegex("^[A-Za-z_][A-Za-z0-9_]*$")]
    private static partial Regex Identifier();
}
