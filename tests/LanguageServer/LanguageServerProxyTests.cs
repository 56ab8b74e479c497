/*
 * C1-C4 the language-server proxy (021) against the castle stand-in, built the way the program
 * builds it: MicroKernel binds the core services of <output>/CoreServices into a kernel that has
 * the error and log agents and the bus, and the proxy is IAgent<ILanguageServerMessage>. The
 * handshake and stop, document sync with highlighting and diagnostics, completion, one online
 * debugging path; then the rules: stop without a server, a document opened before the handshake
 * ends.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using AgentModel.Contract;
using LanguageServerProxy.Bus.Messages.Events;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.CommandResults;
using LanguageServerProxy.Messages.Commands;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode.Responses;
using LanguageServerProxy.Messages.Requests;
using LanguageServerProxy.Messages.Responses;
using MessageBus;
using MicroKernel;
using Ninject;
using CompletionItem = LanguageServerProxy.Messages.Completion.CompletionItem;

namespace Galtenix.Tests.LanguageServer;

/// <summary>
/// xUnit makes a new instance for each test, so every test gets its own kernel, proxy, temp folder
/// and spy. DisposeAsync stops the server and fails the test if any error reached the spy.
/// </summary>
public sealed class LanguageServerProxyTests : IAsyncLifetime
{
    /// <summary>
    /// Bounds every callback wait in Ask and the breakpoint waits, so a reply that never comes
    /// fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private const string Program = """
        PROGRAM Main
        VAR
          counter : INT := 5;
          flag : BOOL;
        END_VAR
        counter := counter + 1;
        IF flag THEN
          counter := 0;
        END_IF
        END_PROGRAM
        """;

    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-lsp-").FullName;
    private readonly Spy _spy = new();
    private readonly IAgent<ILanguageServerMessage> _proxy;
    private readonly FileIdentifier _file;

    public LanguageServerProxyTests()
    {
        var kernel = new StandardKernel();
        kernel.Bind<IAgent<Exception>>().ToConstant(_spy);
        kernel.Bind<IAgent<LogMessage>, ISyncAgent<LogMessage>>().ToConstant(_spy);
        kernel.Bind<IMessageBus>().ToConstant(_spy);
        // The spy bindings above must exist before the proxy is resolved on the next line, so the
        // proxy is built with the spy as its error agent, log and bus.
        new AssemblyLoader().BindCoreServices(kernel, Path.Combine(AppContext.BaseDirectory, "..", "..", "out", "CoreServices"), _spy);
        _proxy = kernel.Get<IAgent<ILanguageServerMessage>>();
        _file = new FileIdentifier { FileName = Path.Combine(_folder, "main.st") };
        // The program is also written to disk inside the folder that Initialize passes as
        // StFilesRootPath.
        File.WriteAllText(_file.FileName, Program);
    }

    [Fact]
    public async Task Handshake_GivesTheServersTriggerCharactersAndTokenTypes_AndStopReportsItStopped()
    {
        // Initialize offers the token types "keyword" and "variable", and the handshake must
        // return them in that order.
        var (triggers, tokenTypes) = await Initialize();

        Assert.Contains(".", triggers);
        Assert.Equal(["keyword", "variable"], tokenTypes.ToArray());
        await Stop();
    }

    [Fact]
    public async Task Document_OpenedAndChanged_IsHighlighted_AndAnUnbalancedBlockIsDiagnosed()
    {
        await Initialize();
        // ProgramOpenedV2 has no callback, so only the replies to the later requests show that it
        // arrived.
        await _proxy.Send(new ProgramOpenedV2 { Identifier = _file, Content = Program, LanguageId = "st" });

        var changed = await Ask<ChangeDocumentResult>(done => _proxy.Send(new ChangeDocumentCommand
        {
            Identifier = _file, Content = Program.Replace("END_IF", ""), OnSuccess = done, OnFailure = () => Task.CompletedTask
        }));
        var diagnostics = await Ask<RequestDiagnosticsResult>(done => _proxy.Send(new RequestDiagnosticsCommand { Identifier = _file, OnSuccess = done }));

        Assert.NotEmpty(changed.Highlights.Tokens);
        var diagnostic = Assert.Single(diagnostics.DiagnosticMessages);
        Assert.Equal(6u, diagnostic.Range.Start.Line);
        Assert.Contains("END_IF", diagnostic.Message);
    }

    [Fact]
    public async Task Completion_OffersAVariableDeclaredInTheDocument()
    {
        await Initialize();
        await _proxy.Send(new ProgramOpenedV2 { Identifier = _file, Content = Program, LanguageId = "st" });

        var items = await Ask<ImmutableArray<CompletionItem>>(done => _proxy.Send(new RequestCompletionListV2
        {
            Identifier = _file, LineNumber = 6, Offset = 4, LastCharacterBeforeCaret = 'f', OnCompletionReceived = done
        }));

        Assert.Contains(items, item => item.Label == "flag");
    }

    [Fact]
    public async Task OnlineSession_ReadsVariables_StopsAtABreakpoint_AndContinues()
    {
        await Initialize();
        // The session id this returns is carried by every later online request.
        var session = await Ask<int>(done => _proxy.Send(new ConnectToOnlineSession
        {
            DeviceSessionId = 3, ConnectionPoint = "127.0.0.1:5000", OnSuccess = done, OnFailure = () => Task.CompletedTask
        }));
        var variables = await Ask<ImmutableArray<VariableItem>>(done => _proxy.Send(new RequestRootOnlineVariables
        {
            SessionId = session, FileName = _file.FileName, OnSuccess = done, OnFailure = () => Task.CompletedTask
        }));
        // Values come back as strings; 5 is counter's initial value from its declaration.
        Assert.Equal("5", variables.Single(v => v.Label == "counter").Value);

        // Breakpoint locations are fetched before any breakpoint is set; only the reply is
        // awaited, not its contents.
        await Ask<BreakpointLocationsResponse>(done => _proxy.Send(new BreakpointLocationsRequest
        {
            SessionId = session, FileNames = [_file.FileName], OnSuccess = done, OnFailure = () => Task.CompletedTask
        }));
        Assert.False(await Ask<bool>(done => _proxy.Send(new SetBreakpointsCommand
        {
            SessionId = session, Parameters = [new BreakpointParameters { FileName = _file.FileName, LineNumber = 1, Offset = 0 }],
            OnSuccess = _ => done(true), OnFailure = () => done(false)
        })));
        await Ask<SetBreakpointsResult>(done => _proxy.Send(new SetBreakpointsCommand
        {
            SessionId = session, Parameters = [new BreakpointParameters { FileName = _file.FileName, LineNumber = 7, Offset = 0 }],
            OnSuccess = done, OnFailure = () => Task.CompletedTask
        }));
        // The stop arrives as a DebuggerSuspendedEvent on the bus rather than as a reply, and the
        // spy turns it into the Suspended task.
        Assert.Equal(7u, (await _spy.Suspended.Task.WaitAsync(Timeout)).Range.Start.Line);

        // A TaskCompletionSource completes only once, so a fresh one is put in before continuing.
        // Without it, the next wait would return the first event at once.
        _spy.Suspended = new(TaskCreationOptions.RunContinuationsAsynchronously);
        await Ask<bool>(done => _proxy.Send(new ContinueExecutingCommand
        {
            SessionId = session, OnSuccess = () => done(true), OnFailure = () => done(false)
        }));
        Assert.Equal(7u, (await _spy.Suspended.Task.WaitAsync(Timeout)).Range.Start.Line);
    }

    /// <summary>
    /// Stop without an Initialize must still call its callback. DisposeAsync then stops a second
    /// time.
    /// </summary>
    [Fact]
    public async Task Stop_WithNoServerRunning_StillReportsStopped()
        => await Stop();

    [Fact]
    public async Task Document_OpenedBeforeTheHandshakeEnds_IsSentOnceTheServerIsReady()
    {
        // Not awaited yet, so the open below is sent while the handshake is still running.
        var initialized = Initialize();
        await _proxy.Send(new ProgramOpenedV2 { Identifier = _file, Content = Program.Replace("END_IF", ""), LanguageId = "st" });
        await initialized;

        var diagnostics = await Ask<RequestDiagnosticsResult>(done => _proxy.Send(new RequestDiagnosticsCommand { Identifier = _file, OnSuccess = done }));
        // One diagnostic shows the content without END_IF reached the server once it was ready.
        Assert.Single(diagnostics.DiagnosticMessages);
    }

    private async Task<(ImmutableArray<string>, ImmutableArray<string>)> Initialize()
        => await Ask<(ImmutableArray<string>, ImmutableArray<string>)>(done => _proxy.Send(new Initialize
        {
            StFilesRootPath = _folder, TokenTypes = ["keyword", "variable"], OnInitialized = done
        }));

    /// <summary>
    /// StopV2's callback takes no value, so it completes the Ask&lt;bool&gt; with true.
    /// </summary>
    private Task Stop() => Ask<bool>(done => _proxy.Send(new StopV2(() => done(true))));

    /// <summary>Sends a message whose callback completes the returned task.</summary>
    private static async Task<T> Ask<T>(Func<Func<T, Task>, Task> send)
    {
        // RunContinuationsAsynchronously keeps the rest of the test from running inline on the
        // thread that calls the proxy's callback.
        var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The callback may fire during send or afterwards; TrySetResult ignores any repeat call.
        await send(value => { answer.TrySetResult(value); return Task.CompletedTask; });
        return await answer.Task.WaitAsync(Timeout);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>
    /// Runs after every test, including ones that already stopped, and fails the test on any error
    /// collected during its whole run.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Stop();
        Assert.Empty(_spy.Errors);
        Directory.Delete(_folder, true);
    }

    /// <summary>The error and log agents and the bus the proxy is given.</summary>
    private sealed class Spy : IAgent<Exception>, IAgent<LogMessage>, ISyncAgent<LogMessage>, IMessageBus
    {
        /// <summary>
        /// Errors go into a ConcurrentQueue, so the proxy can report them from any thread while the
        /// test runs.
        /// </summary>
        public ConcurrentQueue<Exception> Errors { get; } = new();
        /// <summary>
        /// Settable so a test can replace it before waiting for a further suspension.
        /// </summary>
        public TaskCompletionSource<DebuggerSuspendedEvent> Suspended { get; set; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public string Name => "spy";
        public Task Send(Exception message) { Errors.Enqueue(message); return Task.CompletedTask; }
        /// <summary>
        /// Log messages are dropped; only errors and suspensions are kept.
        /// </summary>
        public Task Send(LogMessage message) => Task.CompletedTask;
        public void Post(LogMessage message) { }
        public StopWaiting Stop() => new(Task.CompletedTask);

        public Task Send(Message message)
        {
            // Only the first suspension per TaskCompletionSource counts; every other bus message
            // is ignored.
            if (message is DebuggerSuspendedEvent suspended) Suspended.TrySetResult(suspended);
            return Task.CompletedTask;
        }
    }
}
