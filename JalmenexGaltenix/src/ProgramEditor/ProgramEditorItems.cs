/*
 * What the program editor's view shows besides the text: a line breakpoint (zero-based line; not
 * enabled while online mode cannot stop on that line), the highlighting of a text (the semantic
 * tokens the language server gave for exactly that text), a problem of the diagnostics, a proposal
 * of the completion list, and a row of the online variables (a program variable or, under an
 * expanded variable, one of its parts) with its polled value, its forced mark and what happened to
 * the value the user gave (prepared, written, refused).
 */
using System.Collections.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using LanguageServerProxy.Messages.Completion;
using LanguageServerProxy.Messages.General;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

public sealed record EditorBreakpoint(uint Line, bool IsEnabled);

public sealed record HighlightSnapshot(string Text, ImmutableArray<SemanticToken> Tokens, ImmutableArray<string> TokenTypes)
{
    public static HighlightSnapshot Empty { get; } = new(string.Empty, [], []);
}

public sealed class DiagnosticRow(uint line, uint character, uint endLine, uint endCharacter, string severity, string message)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;

    public uint EndLine { get; } = endLine;

    public uint EndCharacter { get; } = endCharacter;

    public string Severity { get; } = severity;

    public string Message { get; } = message;

    public bool IsError => Severity == "Error";

    public string Text => $"{Line + 1}:{Character + 1}  {Severity}  {Message}";
}

public sealed class CompletionRow(CompletionItem item)
{
    public CompletionItem Item { get; } = item;

    public string Label => Item.Label;

    public string Detail => Item.LabelDescription ?? Item.Detail ?? string.Empty;

    public string Kind => Item.Kind?.ToString() ?? string.Empty;
}

public sealed partial class OnlineVariableRow : ObservableObject
{
    public OnlineVariableRow(Guid id, Guid ownerId, int depth)
    {
        Id = id;
        OwnerId = ownerId;
        Depth = depth;
    }

    public Guid Id { get; }

    public Guid OwnerId { get; }

    public int Depth { get; }

    public Avalonia.Thickness Indent => new(Depth * 16, 0, 0, 0);

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _typeName = string.Empty;

    [ObservableProperty]
    private string _value = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ForcedMark))]
    private bool _isForced;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ExpanderGlyph))]
    private bool _hasChildren;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ExpanderGlyph))]
    private bool _isExpanded;

    [ObservableProperty]
    private string _preparedValue = string.Empty;

    [ObservableProperty]
    private string _state = string.Empty;

    public string ForcedMark => IsForced ? "F" : string.Empty;

    public string ExpanderGlyph => HasChildren ? IsExpanded ? "−" : "+" : string.Empty;
}
