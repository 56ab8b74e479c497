/*
 * The document tab of one program, function or function block (IStEditorPresenter): its Editor
 * holds what the view shows and does. Load reads the component's name and source file from the
 * project tree, shows the file's text and opens it on the language server, which highlights it and
 * reports its problems. Every edit marks the tab modified and, after a short pause, sends the new
 * text to the language server (fresh highlighting and diagnostics follow); completions are asked
 * for the caret's place with the text sent first. Save (by the IDE before the project is saved,
 * or by the tab's Save button) writes the file. The breakpoints, the online variables and
 * the debugger's location come from ProgramEditors; the methods that show them may be called from
 * any thread and change the tab on the UI thread. Closing the tab closes the file on the server.
 */
using System.Collections.Immutable;
using Application;
using Avalonia.Threading;
using EditorModule.Messages.OnlineMode;
using EditorModule.MessageSystem;
using LanguageServerProxy.Messages.Diagnostics;
using LanguageServerProxy.Messages.Responses;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

public sealed class ProgramEditorPresenter : TabDocument, IStEditorPresenter
{
    private static readonly TimeSpan SyncDelay = TimeSpan.FromMilliseconds(300);

    private readonly ProgramEditors _editors;
    private readonly LanguageServerSession _languageServer;
    private readonly ProjectTreeClient _projectTree;
    private CancellationTokenSource? _pendingSync;
    private string? _syncedText;

    internal ProgramEditorPresenter(Guid componentUId, ProgramEditors editors, LanguageServerSession languageServer, ProjectTreeClient projectTree)
    {
        _editors = editors;
        _languageServer = languageServer;
        _projectTree = projectTree;
        ComponentUId = componentUId;
        DocumentUrn = editors.DocumentUrn;
        Id = componentUId.ToString();
        Title = "Program";
        CanFloat = false;
        Editor = new ProgramEditorContext(this);
    }

    public ProgramEditorContext Editor { get; }

    /// <summary>
    /// The full path of the component's source file; null until loaded.
    /// </summary>
    public string? FileName { get; private set; }

    public bool IsLoaded { get; private set; }

    internal async Task Load()
    {
        try
        {
            var tree = await _projectTree.Load();
            var node = tree.Nodes.FirstOrDefault(candidate => candidate.UniqueId == ComponentUId)
                       ?? throw new InvalidOperationException($"The open project has no component {ComponentUId}.");
            var fileName = node.FileNames.FirstOrDefault(name => !string.IsNullOrEmpty(name))
                           ?? throw new InvalidOperationException($"{node.Name} has no source file.");
            var text = File.Exists(fileName) ? await File.ReadAllTextAsync(fileName) : string.Empty;

            FileName = fileName;
            await Ui(() =>
            {
                Title = node.Name;
                Editor.ShowLoadedText(text);
                IsModified = false;
            });
            _syncedText = text;

            await _languageServer.EnsureStarted(tree.ProjectFileName);
            await _languageServer.Open(fileName, text);
            await _languageServer.RequestHighlight(fileName, highlight => ShowHighlight(text, highlight));
            await RequestDiagnostics();

            IsLoaded = true;
            _editors.Loaded(this);
        }
        catch (Exception exception)
        {
            await Ui(() => Editor.Status = $"The program could not be opened: {exception.Message}");
            throw;
        }
    }

    /// <summary>
    /// Replaces the text, as an edit of the user.
    /// </summary>
    public void SetEditorText(string text) => Post(() => Editor.Text = text);

    public override async Task Save()
    {
        if (FileName is not { } fileName || !IsLoaded)
            return;

        var text = Editor.Text;
        await File.WriteAllTextAsync(fileName, text);
        await Ui(() =>
        {
            if (Editor.Text == text)
                IsModified = false;
            Editor.Status = $"Saved {Path.GetFileName(fileName)}.";
        });
    }

    public override bool OnClose()
    {
        _pendingSync?.Cancel();
        _editors.Closed(this);
        return base.OnClose();
    }

    /// <summary>
    /// The user changed the text (UI thread).
    /// </summary>
    internal void OnUserEdited()
    {
        IsModified = true;
        _pendingSync?.Cancel();
        var pending = _pendingSync = new CancellationTokenSource();
        _editors.Observe(SyncLater(pending.Token));
    }

    internal void ToggleBreakpoint(uint line)
    {
        if (!IsLoaded)
            return;

        Editor.Status = _editors.ToggleBreakpoint(this, line) ?? string.Empty;
    }

    /// <summary>
    /// Asks for the completions at the caret (UI thread); they are shown when they come.
    /// </summary>
    internal async Task RequestCompletion(int caretIndex)
    {
        if (FileName is not { } fileName || !IsLoaded)
            return;

        await FlushSync();
        var text = Editor.Text;
        caretIndex = Math.Clamp(caretIndex, 0, text.Length);
        var (line, character) = TextPositions.ToLineCharacter(text, caretIndex);
        var lastCharacter = caretIndex > 0 ? text[caretIndex - 1] : '\0';
        await _languageServer.RequestCompletion(fileName, line, character, lastCharacter,
            items => Ui(() => Editor.ShowCompletions(items, text)));
    }

    internal void Raise(Event @event) => _editors.Raise(@event);

    internal void ShowBreakpoints(ImmutableArray<EditorBreakpoint> breakpoints) => Post(() => Editor.Breakpoints = breakpoints);

    internal void ShowOnline(bool isOnline) => Post(() => Editor.ShowOnline(isOnline));

    internal void ShowValue(OnlineVariable variable) => Post(() => Editor.ShowValue(variable, ComponentUId));

    internal void RemoveVariables(ImmutableArray<Guid> variableIds) => Post(() => Editor.RemoveVariables(variableIds));

    internal void ShowVariableState(Guid variableUId, string state, bool clearPreparedValue) =>
        Post(() => Editor.ShowVariableState(variableUId, state, clearPreparedValue));

    internal void ShowDebuggerLocation(DocumentRange? range, bool bringIntoView) => Post(() =>
    {
        Editor.DebuggerRange = range;
        if (bringIntoView && range?.Start is { } start)
            Editor.Reveal(start.Line, start.Character);
    });

    private async Task SyncLater(CancellationToken token)
    {
        try
        {
            await Task.Delay(SyncDelay, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await Sync();
    }

    /// <summary>
    /// Sends the text to the language server now if it has not got it yet.
    /// </summary>
    private async Task FlushSync()
    {
        var text = await Dispatcher.UIThread.InvokeAsync(() => Editor.Text);
        if (text == _syncedText)
            return;

        _pendingSync?.Cancel();
        await Sync();
    }

    private async Task Sync()
    {
        if (FileName is not { } fileName || !IsLoaded)
            return;

        var text = await Dispatcher.UIThread.InvokeAsync(() => Editor.Text);
        if (text == _syncedText)
            return;

        _syncedText = text;
        await _languageServer.Change(fileName, text, highlight => ShowHighlight(text, highlight));
        await RequestDiagnostics();
    }

    private Task RequestDiagnostics() =>
        FileName is { } fileName
            ? _languageServer.RequestDiagnostics(fileName, ShowDiagnostics)
            : Task.CompletedTask;

    private Task ShowHighlight(string text, RedrawHighlight highlight) =>
        Ui(() => Editor.Highlight = new HighlightSnapshot(text, highlight.Tokens.IsDefault ? [] : highlight.Tokens, _languageServer.TokenTypes));

    private Task ShowDiagnostics(ImmutableArray<DiagnosticMessage> messages) =>
        Ui(() => Editor.Problems =
        [
            .. messages.Select(message => new DiagnosticRow(message.Range.Start.Line, message.Range.Start.Character,
                    message.Range.End.Line, message.Range.End.Character, message.Severity.ToString(), message.Message ?? string.Empty))
                .OrderBy(row => row.Line).ThenBy(row => row.Character)
        ]);

    private static Task Ui(Action action) => Dispatcher.UIThread.InvokeAsync(action).GetTask();

    private static void Post(Action action) => Dispatcher.UIThread.Post(action);
}
