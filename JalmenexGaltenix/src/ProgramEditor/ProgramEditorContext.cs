/*
 * What a program editor tab shows and does (the view binds to it; UI thread only): the text and
 * the caret, the highlighting, breakpoints, problems and completion proposals of the text, the
 * debugger's location, and in online mode the program's variables with their polled values. On
 * the selected variable the user writes a value now, forces it, prepares it (as forced or not) for
 * the IDE's "write prepared values", drops a prepared value or releases the forcing; expanding a
 * variable with parts asks for the parts' values too. Each of these becomes the editor event the
 * online mode of the IDE acts on.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EditorModule.Messages.Events.OnlineMode;
using EditorModule.Messages.OnlineMode;
using LanguageServerProxy.Messages.Completion;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

public sealed partial class ProgramEditorContext : ObservableObject
{
    /// <summary>
    /// The state of a variable whose forcing is being released, until it is polled unforced.
    /// </summary>
    private const string Releasing = "releasing…";

    private readonly ProgramEditorPresenter _presenter;
    private readonly Dictionary<Guid, OnlineVariableRow> _rows = new();
    private bool _showingLoadedText;

    internal ProgramEditorContext(ProgramEditorPresenter presenter)
    {
        _presenter = presenter;
    }

    /// <summary>
    /// Asks the view to put the caret on a zero-based line and character and to show it.
    /// </summary>
    public event Action<uint, uint>? RevealRequested;

    [ObservableProperty]
    private string _text = string.Empty;

    [ObservableProperty]
    private int _caretIndex;

    [ObservableProperty]
    private bool _isLoaded;

    [ObservableProperty]
    private string _status = "Loading…";

    [ObservableProperty]
    private HighlightSnapshot _highlight = HighlightSnapshot.Empty;

    [ObservableProperty]
    private ImmutableArray<EditorBreakpoint> _breakpoints = [];

    [ObservableProperty]
    private ImmutableArray<DiagnosticRow> _problems = [];

    [ObservableProperty]
    private DocumentRange? _debuggerRange;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(WriteValueCommand), nameof(ForceValueCommand), nameof(PrepareValueCommand),
        nameof(UnforceValueCommand), nameof(DropPreparedValueCommand))]
    private bool _isOnline;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(WriteValueCommand), nameof(ForceValueCommand), nameof(PrepareValueCommand),
        nameof(UnforceValueCommand), nameof(DropPreparedValueCommand))]
    private OnlineVariableRow? _selectedVariable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(WriteValueCommand), nameof(ForceValueCommand), nameof(PrepareValueCommand))]
    private string _newValue = string.Empty;

    [ObservableProperty]
    private bool _prepareAsForced;

    [ObservableProperty]
    private bool _hasCompletions;

    [ObservableProperty]
    private CompletionRow? _selectedCompletion;

    public ObservableCollection<CompletionRow> Completions { get; } = [];

    public ObservableCollection<OnlineVariableRow> Variables { get; } = [];

    public string ProblemsHeader => Problems.IsDefaultOrEmpty ? "Problems" : $"Problems ({Problems.Length})";

    public string VariablesHeader => IsOnline ? $"Online variables ({Variables.Count})" : "Online variables (offline)";

    internal void ShowLoadedText(string text)
    {
        _showingLoadedText = true;
        try
        {
            Text = text;
            CaretIndex = 0;
        }
        finally
        {
            _showingLoadedText = false;
        }

        IsLoaded = true;
        Status = string.Empty;
    }

    partial void OnTextChanged(string value)
    {
        if (!_showingLoadedText && IsLoaded)
            _presenter.OnUserEdited();
    }

    partial void OnProblemsChanged(ImmutableArray<DiagnosticRow> value) => OnPropertyChanged(nameof(ProblemsHeader));

    partial void OnIsOnlineChanged(bool value) => OnPropertyChanged(nameof(VariablesHeader));

    public void Reveal(uint line, uint character)
    {
        CaretIndex = TextPositions.ToIndex(Text, line, character);
        RevealRequested?.Invoke(line, character);
    }

    [RelayCommand]
    private Task Save() => _presenter.Save();

    public void ToggleBreakpoint(uint line) => _presenter.ToggleBreakpoint(line);

    public Task RequestCompletion() => _presenter.RequestCompletion(CaretIndex);

    // ----- Completion -----

    internal void ShowCompletions(ImmutableArray<CompletionItem> items, string forText)
    {
        Completions.Clear();
        if (Text == forText && !items.IsDefaultOrEmpty)
            foreach (var item in items.OrderBy(item => item.SortText ?? item.Label, StringComparer.OrdinalIgnoreCase))
                Completions.Add(new CompletionRow(item));
        SelectedCompletion = Completions.FirstOrDefault();
        HasCompletions = Completions.Count > 0;
    }

    public void ClearCompletions()
    {
        Completions.Clear();
        SelectedCompletion = null;
        HasCompletions = false;
    }

    /// <summary>
    /// Puts the proposal into the text: its edit's range (stretched to the caret), else the word
    /// before the caret is replaced.
    /// </summary>
    public void ApplyCompletion(CompletionRow row)
    {
        var item = row.Item;
        var text = Text;
        var caret = Math.Clamp(CaretIndex, 0, text.Length);
        int start, end;
        string newText;
        if (item.TextEditV2 is { } edit && (edit.ReplaceRange ?? edit.Range ?? edit.InsertRange) is { } range)
        {
            start = TextPositions.ToIndex(text, range.Start.Line, range.Start.Character);
            end = TextPositions.ToIndex(text, range.End.Line, range.End.Character);
            newText = edit.NewText;
        }
        else if (item.TextEdit is { } oldEdit)
        {
            start = TextPositions.ToIndex(text, oldEdit.StartLine, oldEdit.StartCharacter);
            end = TextPositions.ToIndex(text, oldEdit.EndLine, oldEdit.EndCharacter);
            newText = oldEdit.NewText;
        }
        else
        {
            start = caret;
            while (start > 0 && (char.IsLetterOrDigit(text[start - 1]) || text[start - 1] == '_'))
                start--;
            end = caret;
            newText = item.InsertText ?? item.Label;
        }

        if (start <= caret && end < caret)
            end = caret;
        if (start > end)
            (start, end) = (end, start);
        if (item.InsertTextFormat == InsertTextFormat.Snippet)
            newText = PlainSnippet(newText);

        ClearCompletions();
        Text = text[..start] + newText + text[end..];
        CaretIndex = start + newText.Length;
    }

    /// <summary>
    /// The text of a snippet with its tab stops dropped and its placeholders' default texts kept.
    /// </summary>
    private static string PlainSnippet(string snippet) =>
        Regex.Replace(Regex.Replace(snippet, @"\$\{\d+:([^}]*)\}", "$1"), @"\$\d+|\$\{\d+\}", string.Empty);

    // ----- Online mode -----

    internal void ShowOnline(bool isOnline)
    {
        IsOnline = isOnline;
        if (!isOnline)
        {
            _rows.Clear();
            Variables.Clear();
            SelectedVariable = null;
            OnPropertyChanged(nameof(VariablesHeader));
        }
    }

    /// <summary>
    /// Shows a polled value: a new root variable goes to the end, a new part under its expanded
    /// owner (a part whose owner is not shown is dropped).
    /// </summary>
    internal void ShowValue(OnlineVariable variable, Guid componentUId)
    {
        if (!IsOnline)
            return;

        if (!_rows.TryGetValue(variable.UniqueId, out var row))
        {
            var isRoot = variable.OwnerUId == componentUId || variable.OwnerUId == Guid.Empty;
            OnlineVariableRow? owner = null;
            if (!isRoot && (!_rows.TryGetValue(variable.OwnerUId, out owner) || !owner.IsExpanded))
                return;

            row = new OnlineVariableRow(variable.UniqueId, variable.OwnerUId, owner is null ? 0 : owner.Depth + 1);
            _rows[row.Id] = row;
            Variables.Insert(owner is null ? Variables.Count : IndexAfterDescendants(owner), row);
            OnPropertyChanged(nameof(VariablesHeader));
        }

        row.Name = variable.VariableName ?? string.Empty;
        row.TypeName = variable.TypeName ?? string.Empty;
        row.Value = variable.Value ?? string.Empty;
        row.IsForced = variable.IsForced;
        row.HasChildren = variable.HasChildren;
        if (!variable.IsForced && row.State == Releasing)
            row.State = string.Empty;
    }

    internal void RemoveVariables(ImmutableArray<Guid> variableIds)
    {
        foreach (var id in variableIds)
            if (_rows.TryGetValue(id, out var row))
                RemoveRow(row);
        OnPropertyChanged(nameof(VariablesHeader));
    }

    internal void ShowVariableState(Guid variableUId, string state, bool clearPreparedValue)
    {
        if (!_rows.TryGetValue(variableUId, out var row))
            return;

        row.State = state;
        if (clearPreparedValue)
            row.PreparedValue = string.Empty;
    }

    /// <summary>
    /// Expands or collapses a variable with parts; the IDE is told which variables of the program
    /// are expanded, so that their parts are polled.
    /// </summary>
    public void ToggleExpanded(OnlineVariableRow row)
    {
        if (!IsOnline || !row.HasChildren)
            return;

        row.IsExpanded = !row.IsExpanded;
        if (!row.IsExpanded)
            foreach (var descendant in Descendants(row).ToArray())
                RemoveRow(descendant);

        _presenter.Raise(new OnlineVariableCollectionChangedEvent
        {
            SenderPluginUrn = _presenter.DocumentUrn,
            ComponentUId = _presenter.ComponentUId,
            OwnerVariableUIds = [.. _rows.Values.Where(candidate => candidate.IsExpanded).Select(candidate => candidate.Id)]
        });
    }

    private bool CanChangeValue() => IsOnline && SelectedVariable is not null && !string.IsNullOrWhiteSpace(NewValue);

    private bool HasSelectedVariable() => IsOnline && SelectedVariable is not null;

    [RelayCommand(CanExecute = nameof(CanChangeValue))]
    private void WriteValue() => ChangeValue(isForced: false, isWriteImmediately: true, "writing…");

    [RelayCommand(CanExecute = nameof(CanChangeValue))]
    private void ForceValue() => ChangeValue(isForced: true, isWriteImmediately: true, "forcing…");

    [RelayCommand(CanExecute = nameof(CanChangeValue))]
    private void PrepareValue()
    {
        SelectedVariable!.PreparedValue = PrepareAsForced ? $"{NewValue.Trim()} (forced)" : NewValue.Trim();
        ChangeValue(PrepareAsForced, isWriteImmediately: false, "checking…");
    }

    [RelayCommand(CanExecute = nameof(HasSelectedVariable))]
    private void DropPreparedValue()
    {
        var row = SelectedVariable!;
        row.PreparedValue = string.Empty;
        row.State = string.Empty;
        _presenter.Raise(new VariableValueWasResetEvent { SenderPluginUrn = _presenter.DocumentUrn, VariableUId = row.Id });
    }

    [RelayCommand(CanExecute = nameof(HasSelectedVariable))]
    private void UnforceValue()
    {
        var row = SelectedVariable!;
        row.State = Releasing;
        _presenter.Raise(new VariableForcingResetEvent { SenderPluginUrn = _presenter.DocumentUrn, VariableUId = row.Id });
    }

    private void ChangeValue(bool isForced, bool isWriteImmediately, string state)
    {
        var row = SelectedVariable!;
        row.State = state;
        _presenter.Raise(new VariableValueChangedEvent
        {
            SenderPluginUrn = _presenter.DocumentUrn,
            VariableUId = row.Id,
            NewValue = NewValue.Trim(),
            IsForced = isForced,
            IsWriteImmediately = isWriteImmediately
        });
    }

    private void RemoveRow(OnlineVariableRow row)
    {
        foreach (var descendant in Descendants(row).ToArray())
        {
            _rows.Remove(descendant.Id);
            Variables.Remove(descendant);
        }

        _rows.Remove(row.Id);
        Variables.Remove(row);
        if (SelectedVariable is not null && !_rows.ContainsKey(SelectedVariable.Id))
            SelectedVariable = null;
    }

    private IEnumerable<OnlineVariableRow> Descendants(OnlineVariableRow row)
    {
        foreach (var child in _rows.Values.Where(candidate => candidate.OwnerId == row.Id && candidate.Id != row.Id))
        {
            yield return child;
            foreach (var descendant in Descendants(child))
                yield return descendant;
        }
    }

    private int IndexAfterDescendants(OnlineVariableRow owner)
    {
        var index = Variables.IndexOf(owner) + 1;
        while (index < Variables.Count && Variables[index].Depth > owner.Depth)
            index++;
        return index;
    }
}
