/*
 * One completion proposal as the language server gave it, with the key of the icon to show.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.Completion;

/// <summary>
/// Carries the proposal unchanged. All nineteen values are passed by position, so callers must keep
/// their order. Tags is not nullable like the other arrays, and a default ImmutableArray passed in
/// throws when enumerated.
/// </summary>
public sealed class CompletionItem(
    string label,
    string? labelDetail,
    string? labelDescription,
    CompletionItemKind? kind,
    ImmutableArray<CompletionItemTag> tags,
    string? detail,
    string? documentation,
    bool? preselect,
    string? insertText,
    InsertTextFormat? insertTextFormat,
    InsertTextMode? insertTextMode,
    TextEdit? textEdit,
    ImmutableArray<TextEdit>? additionalTextEdits,
    ImmutableArray<string>? commitCharacters,
    string? sortText,
    string? filterText,
    TextEditV2? textEditV2,
    ImmutableArray<TextEditV2>? additionalTextEditsV2,
    string? imageSource)
{
    public string Label { get; } = label;

    public string? LabelDetail { get; } = labelDetail;

    public string? LabelDescription { get; } = labelDescription;

    public CompletionItemKind? Kind { get; } = kind;

    public ImmutableArray<CompletionItemTag> Tags { get; } = tags;

    public string? Detail { get; } = detail;

    public string? Documentation { get; } = documentation;

    public bool? Preselect { get; } = preselect;

    public string? InsertText { get; } = insertText;

    public InsertTextFormat? InsertTextFormat { get; } = insertTextFormat;

    public InsertTextMode? InsertTextMode { get; } = insertTextMode;

    /// <summary>
    /// TextEdit holds one range as separate line and character numbers. TextEditV2 can hold
    /// separate insert and replace ranges. Both forms are carried, each with its own additional
    /// edits.
    /// </summary>
    public TextEdit? TextEdit { get; } = textEdit;

    public ImmutableArray<TextEdit>? AdditionalTextEdits { get; } = additionalTextEdits;

    /// <summary>
    /// Null means the server sent no commit characters, which differs from an empty array.
    /// </summary>
    public ImmutableArray<string>? CommitCharacters { get; } = commitCharacters;

    public string? SortText { get; } = sortText;

    public string? FilterText { get; } = filterText;

    public TextEditV2? TextEditV2 { get; } = textEditV2;

    public ImmutableArray<TextEditV2>? AdditionalTextEditsV2 { get; } = additionalTextEditsV2;

    /// <summary>
    /// Key of the icon to show for this proposal.
    /// </summary>
    public string? ImageSource { get; } = imageSource;
}
