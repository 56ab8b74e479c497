/*
 * Reads Structured Text well enough for the stand-in: splits a document into tokens (keywords,
 * types, identifiers, numbers, strings, comments), finds the declarations of VAR ... END_VAR blocks
 * ("a, b : INT := 5;", "m : ARRAY[0..3] OF BOOL;", "s : MyStruct;"), the STRUCT types of
 * TYPE ... END_TYPE blocks, the statement lines of the code body, and unbalanced blocks such as an
 * IF without END_IF. Lines and characters are zero-based, as in LSP.
 */
using System.Text.RegularExpressions;

namespace LanguageServerStandIn;

internal enum TokenKind
{
    Keyword,
    Type,
    Identifier,
    Number,
    String,
    Comment
}

internal sealed record Token(int Line, int Character, int Length, TokenKind Kind, string Text);

internal sealed record Declaration(string Name, string Type, string? InitialValue, string Block, int Line, int Character);

internal sealed record StructType(string Name, IReadOnlyList<Declaration> Members);

internal sealed record BlockProblem(int Line, int Character, int Length, string Message);

internal sealed class StructuredText
{
    /// <summary>
    /// Only these words become Keyword tokens. Words such as TASK, CONFIGURATION or RESOURCE, which
    /// IEC 61131-3 also reserves, are tokenized as identifiers, so UnbalancedBlocks does not check
    /// the blocks they open.
    /// </summary>
    public static readonly string[] Keywords =
    [
        "PROGRAM", "END_PROGRAM", "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION_BLOCK",
        "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_GLOBAL", "VAR_TEMP", "VAR_EXTERNAL",
        "VAR_CONFIG", "CONSTANT", "RETAIN", "END_VAR", "TYPE", "END_TYPE", "STRUCT", "END_STRUCT",
        "ARRAY", "OF", "AT", "IF", "THEN", "ELSIF", "ELSE", "END_IF", "CASE", "END_CASE", "FOR", "TO",
        "BY", "DO", "END_FOR", "WHILE", "END_WHILE", "REPEAT", "UNTIL", "END_REPEAT", "RETURN", "EXIT",
        "AND", "OR", "XOR", "NOT", "MOD", "TRUE", "FALSE"
    ];

    public static readonly string[] ElementaryTypes =
    [
        "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "INT", "DINT", "LINT", "USINT", "UINT",
        "UDINT", "ULINT", "REAL", "LREAL", "STRING", "WSTRING", "TIME", "DATE", "TIME_OF_DAY", "TOD",
        "DATE_AND_TIME", "DT"
    ];

    private static readonly HashSet<string> KeywordSet = new(Keywords, StringComparer.OrdinalIgnoreCase);
    private static readonly HashSet<string> ElementaryTypeSet = new(ElementaryTypes, StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, string> BlockEnds = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PROGRAM"] = "END_PROGRAM", ["FUNCTION"] = "END_FUNCTION", ["FUNCTION_BLOCK"] = "END_FUNCTION_BLOCK",
        ["VAR"] = "END_VAR", ["VAR_INPUT"] = "END_VAR", ["VAR_OUTPUT"] = "END_VAR", ["VAR_IN_OUT"] = "END_VAR",
        ["VAR_GLOBAL"] = "END_VAR", ["VAR_TEMP"] = "END_VAR", ["VAR_EXTERNAL"] = "END_VAR", ["VAR_CONFIG"] = "END_VAR",
        ["TYPE"] = "END_TYPE", ["STRUCT"] = "END_STRUCT", ["IF"] = "END_IF", ["CASE"] = "END_CASE",
        ["FOR"] = "END_FOR", ["WHILE"] = "END_WHILE", ["REPEAT"] = "END_REPEAT"
    };

    private static readonly Regex DeclarationPattern = new(
        @"^\s*(?<names>[A-Za-z_]\w*(?:\s*,\s*[A-Za-z_]\w*)*)\s*(?:AT\s+%\S+\s*)?:\s*(?<type>[^;]+?)\s*(?::=\s*(?<init>.+?))?\s*;",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly Regex StructStartPattern = new(
        @"^\s*(?<name>[A-Za-z_]\w*)\s*:\s*STRUCT\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static readonly Regex TypeNamePattern = new(
        @"^\s*(?<name>[A-Za-z_]\w*)\s*:", RegexOptions.Compiled);

    public StructuredText(string text)
    {
        Text = text;
        Lines = text.Replace("\r\n", "\n").Split('\n');
        Tokens = Tokenize(Lines);
        CodeLines = StripComments(Lines);
        ParseDeclarations();
    }

    public string Text { get; }

    public string[] Lines { get; }

    public IReadOnlyList<Token> Tokens { get; }

    /// <summary>The lines with comments and strings blanked out, same lengths as Lines.</summary>
    private string[] CodeLines { get; }

    public List<Declaration> Declarations { get; } = new();

    public List<StructType> StructTypes { get; } = new();

    /// <summary>All names declared in TYPE blocks, structs and others (enums, aliases).</summary>
    public List<string> TypeNames { get; } = new();

    /// <summary>
    /// Lines of the code body: outside VAR and TYPE blocks, not blank, and not only a block header
    /// or an END_ line.
    /// </summary>
    public IReadOnlyList<int> StatementLines()
    {
        var result = new List<int>();
        var inDeclarations = false;
        for (var line = 0; line < CodeLines.Length; line++)
        {
            var words = Words(CodeLines[line]);
            if (words.Count == 0)
                continue;
            var first = words[0].ToUpperInvariant();
            if (first.StartsWith("VAR", StringComparison.Ordinal) && BlockEnds.ContainsKey(first) || first == "TYPE")
            {
                inDeclarations = true;
                continue;
            }

            if (first is "END_VAR" or "END_TYPE")
            {
                inDeclarations = false;
                continue;
            }

            if (inDeclarations || first.StartsWith("END_", StringComparison.Ordinal) || first == "ELSE"
                || first is "PROGRAM" or "FUNCTION" or "FUNCTION_BLOCK")
                continue;
            result.Add(line);
        }

        return result;
    }

    /// <summary>
    /// Walks the block keywords with a stack: a closer that does not match the innermost open
    /// block, and every block left open at the end, is a problem.
    /// </summary>
    public IReadOnlyList<BlockProblem> UnbalancedBlocks()
    {
        var problems = new List<BlockProblem>();
        var open = new Stack<Token>();
        for (var index = 0; index < Tokens.Count; index++)
        {
            var token = Tokens[index];
            if (token.Kind != TokenKind.Keyword)
                continue;
            var word = token.Text.ToUpperInvariant();
            // "END_STRUCT" closes STRUCT, but "ARRAY ... OF STRUCT" is not used here; a STRUCT
            // keyword always opens a block.
            if (BlockEnds.ContainsKey(word))
            {
                open.Push(token);
                continue;
            }

            if (!word.StartsWith("END_", StringComparison.Ordinal))
                continue;

            if (!open.Any(o => BlockEnds[o.Text].Equals(word, StringComparison.OrdinalIgnoreCase)))
            {
                problems.Add(new BlockProblem(token.Line, token.Character, token.Length,
                    $"{word} has no matching {OpenerOf(word)}"));
                continue;
            }

            while (open.Count > 0)
            {
                var opener = open.Pop();
                if (BlockEnds[opener.Text].Equals(word, StringComparison.OrdinalIgnoreCase))
                    break;
                problems.Add(new BlockProblem(opener.Line, opener.Character, opener.Length,
                    $"{opener.Text.ToUpperInvariant()} is not closed by {BlockEnds[opener.Text]}"));
            }
        }

        foreach (var opener in open)
            problems.Add(new BlockProblem(opener.Line, opener.Character, opener.Length,
                $"{opener.Text.ToUpperInvariant()} is not closed by {BlockEnds[opener.Text]}"));

        return problems.OrderBy(p => p.Line).ThenBy(p => p.Character).ToList();
    }

    public static bool IsKeyword(string word) => KeywordSet.Contains(word);

    public static bool IsElementaryType(string word) => ElementaryTypeSet.Contains(word);

    /// <summary>Offset into Text of a zero-based line and character, clamped to the text.</summary>
    public int OffsetOf(int line, int character)
    {
        var offset = 0;
        for (var i = 0; i < line && i < Lines.Length; i++)
            offset += Lines[i].Length + 1;
        var normalized = Text.Replace("\r\n", "\n");
        return Math.Clamp(offset + character, 0, normalized.Length);
    }

    private static string OpenerOf(string closer) =>
        string.Join(" or ", BlockEnds.Where(p => p.Value.Equals(closer, StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Key).Take(closer.Equals("END_VAR", StringComparison.OrdinalIgnoreCase) ? 1 : 3));

    private void ParseDeclarations()
    {
        string? block = null;
        StructType? openStruct = null;
        List<Declaration>? structMembers = null;
        for (var line = 0; line < CodeLines.Length; line++)
        {
            var code = CodeLines[line];
            var words = Words(code);
            if (words.Count == 0)
                continue;
            var first = words[0].ToUpperInvariant();

            if (block is null)
            {
                if (BlockEnds.TryGetValue(first, out var end) && (end == "END_VAR" || end == "END_TYPE"))
                {
                    block = first;
                    // "TYPE Name : STRUCT" on the TYPE line itself.
                    var rest = code[(code.IndexOf(words[0], StringComparison.Ordinal) + words[0].Length)..];
                    if (first == "TYPE")
                        ParseTypeLine(rest, line, ref openStruct, ref structMembers);
                }

                continue;
            }

            if (first is "END_VAR" or "END_TYPE")
            {
                block = null;
                continue;
            }

            if (block == "TYPE")
            {
                ParseTypeLine(code, line, ref openStruct, ref structMembers);
                continue;
            }

            AddDeclarations(code, line, block, Declarations);
        }
    }

    private void ParseTypeLine(string code, int line, ref StructType? openStruct, ref List<Declaration>? members)
    {
        if (members is not null && openStruct is not null)
        {
            if (Regex.IsMatch(code, @"^\s*END_STRUCT\b", RegexOptions.IgnoreCase))
            {
                StructTypes.Add(openStruct with { Members = members });
                openStruct = null;
                members = null;
                return;
            }

            AddDeclarations(code, line, "STRUCT", members);
            return;
        }

        var structStart = StructStartPattern.Match(code);
        if (structStart.Success)
        {
            openStruct = new StructType(structStart.Groups["name"].Value, []);
            members = new List<Declaration>();
            TypeNames.Add(openStruct.Name);
            return;
        }

        var typeName = TypeNamePattern.Match(code);
        if (typeName.Success)
            TypeNames.Add(typeName.Groups["name"].Value);
    }

    private static void AddDeclarations(string code, int line, string block, List<Declaration> target)
    {
        var match = DeclarationPattern.Match(code);
        if (!match.Success)
            return;
        var type = Regex.Replace(match.Groups["type"].Value.Trim(), @"\s+", " ");
        var initialValue = match.Groups["init"].Success ? match.Groups["init"].Value.Trim() : null;
        var namesGroup = match.Groups["names"];
        foreach (Match name in Regex.Matches(namesGroup.Value, @"[A-Za-z_]\w*"))
            target.Add(new Declaration(name.Value, type, initialValue, block, line, namesGroup.Index + name.Index));
    }

    private static List<string> Words(string code) =>
        Regex.Matches(code, @"[A-Za-z_]\w*").Select(m => m.Value).ToList();

    /// <summary>
    /// Blanks comments and string literals with spaces, keeping every line's length, so that
    /// declarations and keywords are only looked for in code.
    /// </summary>
    private static string[] StripComments(string[] lines)
    {
        var result = new string[lines.Length];
        var inBlockComment = false;
        for (var l = 0; l < lines.Length; l++)
        {
            var chars = lines[l].ToCharArray();
            for (var i = 0; i < chars.Length; i++)
            {
                if (inBlockComment)
                {
                    if (chars[i] == '*' && i + 1 < chars.Length && chars[i + 1] == ')')
                    {
                        chars[i] = chars[i + 1] = ' ';
                        i++;
                        inBlockComment = false;
                    }
                    else
                        chars[i] = ' ';
                    continue;
                }

                if (chars[i] == '(' && i + 1 < chars.Length && chars[i + 1] == '*')
                {
                    chars[i] = chars[i + 1] = ' ';
                    i++;
                    inBlockComment = true;
                    continue;
                }

                if (chars[i] == '/' && i + 1 < chars.Length && chars[i + 1] == '/')
                {
                    for (var j = i; j < chars.Length; j++)
                        chars[j] = ' ';
                    break;
                }

                // As in Tokenize, the first matching quote ends the literal. Text after an IEC
                // 61131-3 $' or $" escape is therefore left as code, where it can be taken for
                // declarations or keywords.
                if (chars[i] is '\'' or '"')
                {
                    var quote = chars[i];
                    var j = i + 1;
                    while (j < chars.Length && chars[j] != quote)
                        chars[j++] = ' ';
                    i = j;
                }
            }

            result[l] = new string(chars);
        }

        return result;
    }

    private static List<Token> Tokenize(string[] lines)
    {
        var tokens = new List<Token>();
        var inBlockComment = false;
        for (var l = 0; l < lines.Length; l++)
        {
            var text = lines[l];
            var i = 0;
            if (inBlockComment)
            {
                var close = text.IndexOf("*)", StringComparison.Ordinal);
                var end = close < 0 ? text.Length : close + 2;
                if (end > 0)
                    tokens.Add(new Token(l, 0, end, TokenKind.Comment, text[..end]));
                if (close < 0)
                    continue;
                inBlockComment = false;
                i = end;
            }

            while (i < text.Length)
            {
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '(' && i + 1 < text.Length && text[i + 1] == '*')
                {
                    var close = text.IndexOf("*)", i + 2, StringComparison.Ordinal);
                    var end = close < 0 ? text.Length : close + 2;
                    tokens.Add(new Token(l, i, end - i, TokenKind.Comment, text[i..end]));
                    inBlockComment = close < 0;
                    i = end;
                    continue;
                }

                if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
                {
                    tokens.Add(new Token(l, i, text.Length - i, TokenKind.Comment, text[i..]));
                    break;
                }

                // A string token ends at the next quote of the same kind. An escaped quote such as
                // $' inside a single-quoted string, which IEC 61131-3 allows, therefore ends the
                // token early, and the rest is read as code. A string with no closing quote runs
                // to the end of its line, and no string spans lines.
                if (c is '\'' or '"')
                {
                    var close = text.IndexOf(c, i + 1);
                    var end = close < 0 ? text.Length : close + 1;
                    tokens.Add(new Token(l, i, end - i, TokenKind.String, text[i..end]));
                    i = end;
                    continue;
                }

                if (char.IsDigit(c))
                {
                    var start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] is '_' or '#' or '.')
                           && !(text[i] == '.' && i + 1 < text.Length && text[i + 1] == '.'))
                        i++;
                    tokens.Add(new Token(l, start, i - start, TokenKind.Number, text[start..i]));
                    continue;
                }

                if (char.IsLetter(c) || c == '_')
                {
                    var start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    // Typed literals such as T#5s or INT#3 are one number token.
                    if (i < text.Length && text[i] == '#')
                    {
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] is '_' or '#' or '.' or ':' or '-'))
                            i++;
                        tokens.Add(new Token(l, start, i - start, TokenKind.Number, text[start..i]));
                        continue;
                    }

                    var word = text[start..i];
                    var kind = IsKeyword(word) ? TokenKind.Keyword
                        : IsElementaryType(word) ? TokenKind.Type
                        : TokenKind.Identifier;
                    tokens.Add(new Token(l, start, i - start, kind, word));
                    continue;
                }

                i++;
            }
        }

        return tokens;
    }
}
