/*
 * The program editor's side of the language server (the IAgent<ILanguageServerMessage> the program
 * loads from CoreServices; absent when none is loaded, then every call does nothing). It starts the
 * server for the folder of the open project (Initialize, once per project: the editor asks when a
 * project is created, when the device is connected and when a program is opened) and stops it when
 * the project is dropped (StopV2 on reset). It keeps the server's copy of each open source file in
 * step (ProgramOpenedV2, SourceCodeChangedV2, ProgramClosedV2; a file still open on the server is
 * closed before it is opened again) and asks for its highlighting, diagnostics and completions.
 * The calls are passed on one at a time, in the order they are made.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.CommandResults;
using LanguageServerProxy.Messages.Commands;
using LanguageServerProxy.Messages.Completion;
using LanguageServerProxy.Messages.Diagnostics;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Messages.Responses;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

internal sealed class LanguageServerSession(IAgent<ILanguageServerMessage>? languageServer, ProjectTreeClient projectTree)
{
    /// <summary>
    /// The language id of the program sources.
    /// </summary>
    public const string LanguageId = "st";

    /// <summary>
    /// The semantic token types the editor colours; the server answers with its legend.
    /// </summary>
    public static readonly ImmutableArray<string> OfferedTokenTypes =
        ["keyword", "type", "variable", "number", "string", "comment", "function", "parameter", "operator"];

    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly HashSet<string> _openFiles = new(StringComparer.OrdinalIgnoreCase);
    private string? _projectFolder;
    private ImmutableArray<string> _tokenTypes = OfferedTokenTypes;

    /// <summary>
    /// The legend of the semantic tokens: a token's type is an index into it.
    /// </summary>
    public ImmutableArray<string> TokenTypes => _tokenTypes;

    /// <summary>
    /// Starts the server for the open project, if it is not running for it yet; with no open
    /// project nothing happens.
    /// </summary>
    public async Task EnsureStarted()
    {
        if (languageServer is null || Volatile.Read(ref _projectFolder) is not null)
            return;

        var tree = await projectTree.Load();
        if (!tree.IsEmpty && !string.IsNullOrEmpty(tree.ProjectFileName))
            await EnsureStarted(tree.ProjectFileName);
    }

    /// <summary>
    /// Starts the server for the folder of the project file; a server running for another folder
    /// is stopped first.
    /// </summary>
    public Task EnsureStarted(string projectFileName) => Locked(async server =>
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(projectFileName)) ?? string.Empty;
        if (string.Equals(_projectFolder, folder, StringComparison.Ordinal))
            return;
        if (_projectFolder is not null)
            await StopServer(server);

        _projectFolder = folder;
        await server.Send(new Initialize
        {
            StFilesRootPath = folder,
            TokenTypes = OfferedTokenTypes,
            OnInitialized = answer =>
            {
                if (!answer.TokenTypes.IsDefaultOrEmpty)
                    _tokenTypes = answer.TokenTypes;
                return Task.CompletedTask;
            }
        });
    });

    /// <summary>
    /// Stops the server when the project is dropped; it forgets the open files.
    /// </summary>
    public Task Stop() => Locked(async server =>
    {
        if (_projectFolder is not null)
            await StopServer(server);
    });

    public Task Open(string fileName, string text) => Locked(async server =>
    {
        if (_openFiles.Contains(fileName))
            await server.Send(new ProgramClosedV2 { Identifier = Identifier(fileName) });
        _openFiles.Add(fileName);
        await server.Send(new ProgramOpenedV2 { Identifier = Identifier(fileName), Content = text, LanguageId = LanguageId });
    });

    /// <summary>
    /// Sends the whole new text; the highlighting of it goes to onHighlight.
    /// </summary>
    public Task Change(string fileName, string text, Func<RedrawHighlight, Task> onHighlight) => Locked(server =>
        _openFiles.Contains(fileName)
            ? server.Send(new SourceCodeChangedV2 { Identifier = Identifier(fileName), Content = text, OnSuccess = onHighlight })
            : Task.CompletedTask);

    public Task Close(string fileName) => Locked(server =>
        _openFiles.Remove(fileName)
            ? server.Send(new ProgramClosedV2 { Identifier = Identifier(fileName) })
            : Task.CompletedTask);

    public Task RequestHighlight(string fileName, Func<RedrawHighlight, Task> onHighlight) => Locked(server =>
        _openFiles.Contains(fileName)
            ? server.Send(new RequestHighlight { Identifier = Identifier(fileName), OnSuccess = onHighlight })
            : Task.CompletedTask);

    public Task RequestDiagnostics(string fileName, Func<ImmutableArray<DiagnosticMessage>, Task> onDiagnostics) => Locked(server =>
        _openFiles.Contains(fileName)
            ? server.Send(new RequestDiagnosticsCommand
            {
                Identifier = Identifier(fileName),
                OnSuccess = (RequestDiagnosticsResult result) => onDiagnostics(result.DiagnosticMessages.IsDefault ? [] : result.DiagnosticMessages)
            })
            : Task.CompletedTask);

    /// <summary>
    /// Asks for the completions at a zero-based line and character of the file's text.
    /// </summary>
    public Task RequestCompletion(string fileName, uint line, uint character, char lastCharacterBeforeCaret,
        Func<ImmutableArray<CompletionItem>, Task> onCompletion) => Locked(server =>
        _openFiles.Contains(fileName)
            ? server.Send(new RequestCompletionListV2
            {
                Identifier = Identifier(fileName),
                LineNumber = line,
                Offset = character,
                LastCharacterBeforeCaret = lastCharacterBeforeCaret,
                OnCompletionReceived = onCompletion
            })
            : Task.CompletedTask);

    private async Task StopServer(IAgent<ILanguageServerMessage> server)
    {
        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        await server.Send(new StopV2(() =>
        {
            stopped.TrySetResult();
            return Task.CompletedTask;
        }));
        _projectFolder = null;
        _openFiles.Clear();
        _tokenTypes = OfferedTokenTypes;
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    private static FileIdentifier Identifier(string fileName) => new() { FileName = fileName };

    private async Task Locked(Func<IAgent<ILanguageServerMessage>, Task> action)
    {
        if (languageServer is null)
            return;

        await _gate.WaitAsync();
        try
        {
            await action(languageServer);
        }
        finally
        {
            _gate.Release();
        }
    }
}
