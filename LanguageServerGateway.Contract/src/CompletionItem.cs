/*
 * One completion proposal as the gateway returns it: what to show (label, description, icon key,
 * details, documentation), whether it is preselected, and the text or edit to insert.
 */
namespace LanguageServerGateway.Contract;

public sealed class CompletionItem(
    string label,
    string labelDescription,
    string? imageSource,
    string? labelDetail,
    string? detail,
    string? documentation,
    bool? preselect,
    string? insertText,
    TextEdit? textEdit)
{
    public string Label { get; } = label;

    public string LabelDescription { get; } = labelDescription;

    public string? ImageSource { get; } = imageSource;

    public string? LabelDetail { get; } = labelDetail;

    public string? Detail { get; } = detail;

    public string? Documentation { get; } = documentation;

    public bool? Preselect { get; } = preselect;

    public string? InsertText { get; } = insertText;

    public TextEdit? TextEdit { get; } = textEdit;
}
