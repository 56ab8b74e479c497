/*
 * The program editor's state, shared by its tabs and its message consumer: the open editor tabs by
 * component, the line breakpoints of every component (kept while the project is open, also for
 * closed tabs), the online session (its id, the places where each debuggable component can stop,
 * the components whose variables are monitored) and the debugger's current location. It raises the
 * editor events through the host's IEventHandler: monitoring of a program started and stopped when
 * its tab opens and closes in online mode, breakpoints added and removed (to the device only in
 * online mode; offline they are handed over when online mode is enabled) and their state changed.
 * For online mode it makes one channel per debuggable component, reads the polled values from it
 * and shows them in that component's tab. The state is changed under a lock; the tabs are told
 * afterwards and change on the UI thread.
 */
using System.Collections.Immutable;
using System.Threading.Channels;
using AgentModel.Contract;
using EditorModule.Messages.Commands.OnlineMode;
using EditorModule.Messages.Events.OnlineMode;
using EditorModule.Messages.OnlineMode;
using EditorModule.MessageSystem;
using UniformResourceName;
using MessageBreakpoint = EditorModule.Messages.OnlineMode.Breakpoint;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

internal sealed class ProgramEditors(
    Urn documentUrn,
    IEventHandler eventHandler,
    LanguageServerSession languageServer,
    ProjectTreeClient projectTree,
    IAgent<Exception> errorHandler)
{
    private readonly Lock _gate = new();
    private readonly Dictionary<Guid, ProgramEditorPresenter> _open = new();
    private readonly Dictionary<Guid, ComponentBreakpoints> _breakpoints = new();
    private OnlineState? _online;
    private (Guid ComponentUId, DocumentRange Range)? _debuggerLocation;

    public Urn DocumentUrn => documentUrn;

    public LanguageServerSession LanguageServer => languageServer;

    /// <summary>
    /// Makes the tab of a program, function or function block; it loads its text in the
    /// background.
    /// </summary>
    public ProgramEditorPresenter Open(Guid componentUId)
    {
        var presenter = new ProgramEditorPresenter(componentUId, this, languageServer, projectTree);
        lock (_gate)
            _open[componentUId] = presenter;
        Observe(presenter.Load());
        return presenter;
    }

    /// <summary>
    /// After a tab has loaded its text: it shows the component's breakpoints, the online mode and
    /// the debugger's location, and in online mode the monitoring of its variables starts.
    /// </summary>
    public void Loaded(ProgramEditorPresenter presenter)
    {
        ImmutableArray<EditorBreakpoint> breakpoints;
        OnlineState? online;
        DocumentRange? location;
        lock (_gate)
        {
            breakpoints = BreakpointsOf(presenter.ComponentUId);
            online = _online;
            location = _debuggerLocation is { } current && current.ComponentUId == presenter.ComponentUId ? current.Range : null;
        }

        presenter.ShowBreakpoints(breakpoints);
        presenter.ShowOnline(online is not null);
        if (online is not null)
            StartMonitoring(presenter, online);
        if (location is not null)
            presenter.ShowDebuggerLocation(location, bringIntoView: true);
    }

    /// <summary>
    /// The user closed the tab: the server's copy of the file is closed and, in online mode, the
    /// monitoring of its variables stops.
    /// </summary>
    public void Closed(ProgramEditorPresenter presenter)
    {
        var stopMonitoring = false;
        lock (_gate)
        {
            if (_open.TryGetValue(presenter.ComponentUId, out var open) && ReferenceEquals(open, presenter))
                _open.Remove(presenter.ComponentUId);
            if (_online is { } online)
                stopMonitoring = online.Monitored.Remove(presenter.ComponentUId);
        }

        if (stopMonitoring)
            Raise(new ProgramMonitoringStoppedEvent { SenderPluginUrn = documentUrn, ProgramComponentUId = presenter.ComponentUId });
        if (presenter.FileName is { } fileName)
            Observe(languageServer.Close(fileName));
    }

    /// <summary>
    /// Adds a breakpoint on the line or removes the one there. In online mode a breakpoint can
    /// only be added where the program can stop, and the device is told; the answer is the
    /// reason of a refusal.
    /// </summary>
    public string? ToggleBreakpoint(ProgramEditorPresenter presenter, uint line)
    {
        var componentUId = presenter.ComponentUId;
        MessageBreakpoint? added = null, removed = null;
        string? refusal = null;
        ImmutableArray<EditorBreakpoint> breakpoints;
        lock (_gate)
        {
            var entry = _breakpoints.TryGetValue(componentUId, out var known)
                ? known
                : new ComponentBreakpoints(presenter.FileName ?? string.Empty, []);
            if (_online?.FileNameOf(componentUId) is { } onlineFileName)
                entry = entry with { FileName = onlineFileName };

            if (entry.Breakpoints.FirstOrDefault(breakpoint => breakpoint.Line == line) is { } existing)
            {
                entry = entry with { Breakpoints = entry.Breakpoints.Remove(existing) };
                if (_online is not null && existing.IsEnabled)
                    removed = ToMessage(componentUId, entry.FileName, existing);
            }
            else if (_online is { } online && !online.CanStopAt(componentUId, line))
                refusal = $"The program cannot stop on line {line + 1}: no breakpoint can be set there in online mode.";
            else
            {
                var breakpoint = new EditorBreakpoint(line, true);
                entry = entry with { Breakpoints = entry.Breakpoints.Add(breakpoint) };
                if (_online is not null)
                    added = ToMessage(componentUId, entry.FileName, breakpoint);
            }

            _breakpoints[componentUId] = entry;
            breakpoints = entry.Breakpoints;
        }

        if (refusal is null)
        {
            if (added is not null)
                Raise(new EnabledBreakpointsAddedEvent { SenderPluginUrn = documentUrn, Breakpoints = [added] });
            if (removed is not null)
                Raise(new EnabledBreakpointsRemovedEvent { SenderPluginUrn = documentUrn, Breakpoints = [removed] });
            Raise(new BreakpointsStateChangedEvent { SenderPluginUrn = documentUrn });
        }

        presenter.ShowBreakpoints(breakpoints);
        return refusal;
    }

    /// <summary>
    /// Online mode starts: a channel for the values of each debuggable component, the breakpoints
    /// the program can stop at (the others stay, not enabled), and the monitoring of the open tabs.
    /// </summary>
    public void EnableOnlineMode(EnableOnlineModeCommand command)
    {
        var possible = command.PossibleBreakpoints.IsDefault
            ? ImmutableDictionary<Guid, PossibleBreakpoint>.Empty
            : command.PossibleBreakpoints.Where(candidate => candidate is not null)
                .GroupBy(candidate => candidate.ComponentUId)
                .ToImmutableDictionary(group => group.Key, group => group.First());
        var online = new OnlineState(command.SessionId, possible);
        var enabled = new List<MessageBreakpoint>();
        List<ProgramEditorPresenter> open;
        lock (_gate)
        {
            _online = online;
            foreach (var (componentUId, entry) in _breakpoints.ToArray())
            {
                var fileName = online.FileNameOf(componentUId) ?? entry.FileName;
                var updated = new ComponentBreakpoints(fileName,
                    [.. entry.Breakpoints.Select(breakpoint => breakpoint with { IsEnabled = online.CanStopAt(componentUId, breakpoint.Line) })]);
                _breakpoints[componentUId] = updated;
                enabled.AddRange(updated.Breakpoints.Where(breakpoint => breakpoint.IsEnabled)
                    .Select(breakpoint => ToMessage(componentUId, fileName, breakpoint)));
            }

            open = [.. _open.Values];
        }

        foreach (var componentUId in possible.Keys)
        {
            var channel = Channel.CreateUnbounded<OnlineVariable>(new UnboundedChannelOptions { SingleReader = true });
            command.AddVariableChannel(componentUId, channel);
            Observe(Read(channel.Reader));
        }

        command.AddBreakpoints(enabled);

        foreach (var presenter in open)
        {
            presenter.ShowOnline(true);
            lock (_gate)
                presenter.ShowBreakpoints(BreakpointsOf(presenter.ComponentUId));
            if (presenter.IsLoaded)
                StartMonitoring(presenter, online);
        }
    }

    /// <summary>
    /// Online mode ends: the values, the debugger's location and the monitoring are dropped; every
    /// breakpoint is enabled again.
    /// </summary>
    public void DisableOnlineMode()
    {
        List<ProgramEditorPresenter> open;
        lock (_gate)
        {
            _online = null;
            _debuggerLocation = null;
            foreach (var (componentUId, entry) in _breakpoints.ToArray())
                _breakpoints[componentUId] = entry with { Breakpoints = [.. entry.Breakpoints.Select(breakpoint => breakpoint with { IsEnabled = true })] };
            open = [.. _open.Values];
        }

        foreach (var presenter in open)
        {
            presenter.ShowOnline(false);
            presenter.ShowDebuggerLocation(null, bringIntoView: false);
            lock (_gate)
                presenter.ShowBreakpoints(BreakpointsOf(presenter.ComponentUId));
        }
    }

    public ImmutableArray<MessageBreakpoint> AllBreakpoints()
    {
        lock (_gate)
            return [.. _breakpoints.SelectMany(entry => entry.Value.Breakpoints.Select(breakpoint => ToMessage(entry.Key, entry.Value.FileName, breakpoint)))];
    }

    /// <summary>
    /// Drops every breakpoint; in online mode the device is told of the enabled ones.
    /// </summary>
    public void RemoveAllBreakpoints()
    {
        var removed = new List<MessageBreakpoint>();
        List<ProgramEditorPresenter> open;
        lock (_gate)
        {
            if (_online is not null)
                removed.AddRange(_breakpoints.SelectMany(entry => entry.Value.Breakpoints.Where(breakpoint => breakpoint.IsEnabled)
                    .Select(breakpoint => ToMessage(entry.Key, entry.Value.FileName, breakpoint))));
            _breakpoints.Clear();
            open = [.. _open.Values];
        }

        if (removed.Count > 0)
            Raise(new EnabledBreakpointsRemovedEvent { SenderPluginUrn = documentUrn, Breakpoints = [.. removed] });
        Raise(new BreakpointsStateChangedEvent { SenderPluginUrn = documentUrn });
        foreach (var presenter in open)
            presenter.ShowBreakpoints([]);
    }

    public void RemoveOnlineVariables(Guid componentUId, ImmutableArray<Guid> variableIds) =>
        Find(componentUId)?.RemoveVariables(variableIds.IsDefault ? [] : variableIds);

    public void UpdateDebuggerLocation(Guid componentUId, DocumentRange range)
    {
        ProgramEditorPresenter? previous = null;
        lock (_gate)
        {
            if (_debuggerLocation is { } current && current.ComponentUId != componentUId)
                previous = _open.GetValueOrDefault(current.ComponentUId);
            _debuggerLocation = (componentUId, range);
        }

        previous?.ShowDebuggerLocation(null, bringIntoView: false);
        Find(componentUId)?.ShowDebuggerLocation(range, bringIntoView: true);
    }

    public void RemoveDebuggerMarker(Guid componentUId)
    {
        lock (_gate)
            if (_debuggerLocation is { } current && current.ComponentUId == componentUId)
                _debuggerLocation = null;

        Find(componentUId)?.ShowDebuggerLocation(null, bringIntoView: false);
    }

    public void ShowDebuggerLocation()
    {
        (Guid ComponentUId, DocumentRange Range)? location;
        lock (_gate)
            location = _debuggerLocation;

        if (location is { } current)
            Find(current.ComponentUId)?.ShowDebuggerLocation(current.Range, bringIntoView: true);
    }

    public void ShowVariableState(Guid componentUId, Guid variableUId, string state, bool clearPreparedValue) =>
        Find(componentUId)?.ShowVariableState(variableUId, state, clearPreparedValue);

    /// <summary>
    /// The project is dropped: the tabs, breakpoints and online state are forgotten and the
    /// language server is stopped.
    /// </summary>
    public Task Reset()
    {
        lock (_gate)
        {
            _open.Clear();
            _breakpoints.Clear();
            _online = null;
            _debuggerLocation = null;
        }

        return languageServer.Stop();
    }

    public void Raise(Event @event) => Observe(eventHandler.Handle(@event));

    /// <summary>
    /// Reports the failure of work nobody waits for to the error agent.
    /// </summary>
    public void Observe(Task task) =>
        task.ContinueWith(t => errorHandler.Send(t.Exception!.InnerExceptions.Count == 1 ? t.Exception.InnerException! : t.Exception),
            TaskContinuationOptions.OnlyOnFaulted);

    private void StartMonitoring(ProgramEditorPresenter presenter, OnlineState online)
    {
        string? fileName;
        lock (_gate)
        {
            fileName = online.FileNameOf(presenter.ComponentUId);
            if (fileName is null || !ReferenceEquals(_online, online) || !online.Monitored.Add(presenter.ComponentUId))
                return;
        }

        Raise(new ProgramMonitoringStartedEvent { SenderPluginUrn = documentUrn, ProgramComponentUId = presenter.ComponentUId, FileName = fileName });
    }

    private async Task Read(ChannelReader<OnlineVariable> reader)
    {
        await foreach (var variable in reader.ReadAllAsync())
            Find(variable.ComponentUId)?.ShowValue(variable);
    }

    private ProgramEditorPresenter? Find(Guid componentUId)
    {
        lock (_gate)
            return _open.GetValueOrDefault(componentUId);
    }

    private ImmutableArray<EditorBreakpoint> BreakpointsOf(Guid componentUId) =>
        _breakpoints.TryGetValue(componentUId, out var entry) ? entry.Breakpoints : [];

    private static MessageBreakpoint ToMessage(Guid componentUId, string fileName, EditorBreakpoint breakpoint) => new()
    {
        ComponentUId = componentUId,
        FileName = fileName,
        LineNumber = breakpoint.Line,
        Offset = 0,
        IsEnabled = breakpoint.IsEnabled
    };

    private sealed record ComponentBreakpoints(string FileName, ImmutableArray<EditorBreakpoint> Breakpoints);

    /// <summary>
    /// The online session as the editor knows it: where each debuggable component can stop and
    /// whose variables are monitored.
    /// </summary>
    private sealed class OnlineState(int sessionId, ImmutableDictionary<Guid, PossibleBreakpoint> possibleBreakpoints)
    {
        public int SessionId { get; } = sessionId;

        public HashSet<Guid> Monitored { get; } = [];

        public string? FileNameOf(Guid componentUId) =>
            possibleBreakpoints.TryGetValue(componentUId, out var possible) ? possible.FileName : null;

        /// <summary>
        /// The line lies in exactly one of the component's places: the language server looks
        /// the place of a breakpoint up by its line.
        /// </summary>
        public bool CanStopAt(Guid componentUId, uint line) =>
            possibleBreakpoints.TryGetValue(componentUId, out var possible) && !possible.Ranges.IsDefault &&
            possible.Ranges.Count(range => range?.Start is not null && range.End is not null && line >= range.Start.Line && line <= range.End.Line) == 1;
    }
}
