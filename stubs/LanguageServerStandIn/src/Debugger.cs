/*
 * The debug/* half of the stand-in: a simulated device program. A session is opened by
 * debug/session/connect and addressed by its id. Variables come from the VAR blocks of each
 * document (the open text, else the file on disk): every declaration is a value item with the stable
 * hash "<uri>#<path>", its type as detail and its initial value; STRUCT members and ARRAY elements
 * are its children (their ident carries the path in "project", which the client sends back
 * unchanged). Writes can be checked only (immediate false), applied at once, or kept in a batch
 * until commitBatch. Breakpoint locations are the statement lines. One thread runs the statement
 * lines of the session's documents in a cycle: about 200 ms after a resume, or after a breakpoint is
 * set while it runs, it stops at the next breakpoint or where the step conditions say and sends a
 * suspension notification with the thread and its top frame. The thread bears the name of the
 * project's task that runs the stopped document (see ThreadNameOf). As the real server debugs
 * through the device session the client connects it to, the stand-in uses that session while it is
 * connected (see KeepDeviceSessionAlive), so the device does not end it as idle.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanguageServerStandIn;

internal sealed class Variable
{
    public required string Uri { get; init; }
    public required string Path { get; init; }
    public required string Label { get; init; }
    public required string Type { get; init; }
    public required int Line { get; init; }
    public required int Character { get; init; }
    public required int Length { get; init; }
    public string? Value { get; set; }
    public string? FixedValue { get; set; }
    public List<Variable> Children { get; } = new();
    public bool IsRoot => !Path.Contains('.') && !Path.Contains('[');
    public string Hash => $"{Uri}#{Path}";
}

internal sealed class Session(int id, int deviceSessionId, string connectionUri)
{
    public int Id { get; } = id;
    public int DeviceSessionId { get; } = deviceSessionId;
    public string ConnectionUri { get; } = connectionUri;
    public Dictionary<int, (string Uri, int Line)> Breakpoints { get; } = new();
    /// <summary>Documents the program runs, in the order the client first named them.</summary>
    public List<string> ProgramUris { get; } = new();
    public bool Suspended { get; set; }
    public (string Uri, int Line)? Current { get; set; }
    public int FrameId { get; set; }
    public Timer? Pending { get; set; }
    public Timer? DeviceKeepAlive { get; set; }
    public bool Closed { get; set; }
}

internal sealed class Batch(int sessionId)
{
    public int SessionId { get; } = sessionId;
    public List<Action> Writes { get; } = new();
    public bool Failed { get; set; }
}

internal sealed class Debugger(LanguageServer server, Lock gate, Log log)
{
    private const string DefaultThreadName = "MainTask";
    private const int ThreadId = 1;
    private const int RunDelayMilliseconds = 200;
    private const int DeviceKeepAliveMilliseconds = 2000;
    private const string DeviceUriPrefix = "galtenix-runtime+";
    private static readonly HttpClient Device = new() { Timeout = TimeSpan.FromSeconds(5) };

    private readonly Dictionary<int, Session> _sessions = new();
    private readonly Dictionary<int, Batch> _batches = new();
    private readonly Dictionary<string, Dictionary<string, Variable>> _variables = new(StringComparer.Ordinal);
    private readonly HashSet<string> _stale = new(StringComparer.Ordinal);
    private int _nextSessionId = 1;
    private int _nextBatchId = 1;
    private int _nextBreakpointId = 1;

    /// <summary>The variables of a changed document are parsed again on next use.</summary>
    public void DocumentChanged(string uri) => _stale.Add(uri);

    public JsonNode Handle(string method, JsonNode? p) => method switch
    {
        "debug/session/connect" => Connect(p),
        "debug/session/close" => Close(p),
        "debug/value/listFixed" => ListFixed(p),
        "debug/value/listDefined" => ListDefined(p),
        "debug/value/children" => Children(p),
        "debug/value/createBatch" => CreateBatch(p),
        "debug/value/read" => Read(p),
        "debug/value/write" => Write(p),
        "debug/value/commitBatch" => CommitBatch(p),
        "debug/textDocument/breakpointLocations" => BreakpointLocations(p),
        "debug/breakpoint/set" => SetBreakpoint(p),
        "debug/breakpoint/clear" => ClearBreakpoint(p),
        "debug/exec/resume" => Resume(p),
        _ => throw new RpcException(RpcException.MethodNotFound, $"method not found: {method}")
    };

    private JsonNode Connect(JsonNode? p)
    {
        var session = new Session(_nextSessionId++, p?["deviceSessionId"]?.GetValue<int>() ?? 0,
            p?["uri"]?.GetValue<string>() ?? string.Empty);
        _sessions[session.Id] = session;
        session.DeviceKeepAlive = KeepDeviceSessionAlive(session);
        log.Write($"session {session.Id} connected to {session.ConnectionUri}, device session {session.DeviceSessionId}");
        return new JsonObject
        {
            ["data"] = new JsonObject { ["sessionId"] = session.Id, ["failureSources"] = new JsonArray() }
        };
    }

    private JsonNode Close(JsonNode? p)
    {
        var session = SessionOf(p);
        session.Closed = true;
        session.Pending?.Dispose();
        session.DeviceKeepAlive?.Dispose();
        _sessions.Remove(session.Id);
        foreach (var batch in _batches.Where(b => b.Value.SessionId == session.Id).Select(b => b.Key).ToList())
            _batches.Remove(batch);
        return new JsonObject();
    }

    /// <summary>
    /// The connection uri is "galtenix-runtime+" and the device's JSON-RPC endpoint; every two seconds
    /// the application state is read there with the device session id (the PLC stand-in ends a
    /// session that is idle for a minute). Another uri gives no device to talk to.
    /// </summary>
    private Timer? KeepDeviceSessionAlive(Session session)
    {
        if (!session.ConnectionUri.StartsWith(DeviceUriPrefix, StringComparison.Ordinal)
            || !Uri.TryCreate(session.ConnectionUri[DeviceUriPrefix.Length..], UriKind.Absolute, out var device))
            return null;
        return new Timer(async _ =>
        {
            try
            {
                var request = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = "getappstate", ["params"] = new JsonArray(session.DeviceSessionId), ["id"] = session.Id };
                using var response = await Device.PostAsync(device, new StringContent(request.ToJsonString(), System.Text.Encoding.UTF8, "application/json"));
            }
            catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException)
            {
                log.Write($"session {session.Id}: device {device} not reached: {exception.Message}");
            }
        }, null, DeviceKeepAliveMilliseconds, DeviceKeepAliveMilliseconds);
    }

    private JsonNode ListFixed(JsonNode? p)
    {
        SessionOf(p);
        return Items(_variables.Keys.ToList().SelectMany(uri => VariablesOf(uri).Values).Where(v => v.FixedValue is not null));
    }

    private JsonNode ListDefined(JsonNode? p)
    {
        var session = SessionOf(p);
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "textDocument missing");
        AddProgram(session, uri);
        var roots = VariablesOf(uri).Values.Where(v => v.IsRoot);
        if (p?["range"] is JsonObject range)
        {
            var first = range["start"]?["line"]?.GetValue<int>() ?? 0;
            var last = range["end"]?["line"]?.GetValue<int>() ?? int.MaxValue;
            roots = roots.Where(v => v.Line >= first && v.Line <= last);
        }

        return Items(roots);
    }

    private JsonNode Children(JsonNode? p)
    {
        SessionOf(p);
        return Items(VariableOf(p?["ident"]).Children);
    }

    private JsonNode CreateBatch(JsonNode? p)
    {
        var session = SessionOf(p);
        var id = _nextBatchId++;
        _batches[id] = new Batch(session.Id);
        return new JsonObject { ["batch"] = id };
    }

    private JsonNode Read(JsonNode? p)
    {
        SessionOf(p);
        return new JsonObject { ["item"] = Item(VariableOf(p?["ident"])) };
    }

    /// <summary>
    /// immediate false only checks the value (the client verifies before it prepares a value).
    /// Otherwise the write is kept in its batch when a batch id is given, else applied at once.
    /// fix sets the fixed value too, clear removes it. The value must fit the type, checked (validate)
    /// or written alike, as the device cannot hold another; an invalid value is a JSON-RPC error and
    /// marks its batch as failed.
    /// </summary>
    private JsonNode Write(JsonNode? p)
    {
        SessionOf(p);
        var variable = VariableOf(p?["ident"]);
        var value = p?["value"]?.GetValue<string>();
        var fix = p?["fix"]?.GetValue<bool>();
        var clear = p?["clear"]?.GetValue<bool>() ?? false;
        var immediate = p?["immediate"]?.GetValue<bool>() ?? true;
        var batchId = p?["batchId"]?.GetValue<int>();
        Batch? batch = null;
        if (batchId is { } id && !_batches.TryGetValue(id, out batch))
            throw new RpcException(RpcException.InvalidParams, $"unknown batch {id}");

        if (!clear && variable.Children.Count > 0)
            return Fail(batch, $"{variable.Label} is a {variable.Type} and cannot be written as a whole");

        string? normalized = null;
        if (!clear && value is not null)
        {
            if (TryNormalize(variable.Type, value, out var checkedValue))
                normalized = checkedValue;
            else
                return Fail(batch, $"'{value}' is not a valid {variable.Type} value");
        }

        if (!immediate && batch is null)
            return new JsonObject();

        void Apply()
        {
            if (clear)
            {
                variable.FixedValue = null;
                return;
            }

            if (normalized is not null)
                variable.Value = normalized;
            if (fix == true)
                variable.FixedValue = variable.Value;
            else if (fix == false)
                variable.FixedValue = null;
        }

        if (batch is not null)
            batch.Writes.Add(Apply);
        else
            Apply();
        return new JsonObject();
    }

    private static JsonNode Fail(Batch? batch, string message)
    {
        if (batch is not null)
            batch.Failed = true;
        throw new RpcException(RpcException.RequestFailed, message);
    }

    /// <summary>"abort" applies nothing when a write of the batch failed; "tear" applies the rest.</summary>
    private JsonNode CommitBatch(JsonNode? p)
    {
        SessionOf(p);
        var id = p?["batch"]?.GetValue<int>() ?? throw new RpcException(RpcException.InvalidParams, "batch missing");
        if (!_batches.Remove(id, out var batch))
            throw new RpcException(RpcException.InvalidParams, $"unknown batch {id}");
        var abort = string.Equals(p["overflow"]?.GetValue<string>(), "abort", StringComparison.OrdinalIgnoreCase);
        if (!(abort && batch.Failed))
            batch.Writes.ForEach(write => write());
        return new JsonObject { ["teared"] = batch.Failed && !abort };
    }

    private JsonNode BreakpointLocations(JsonNode? p)
    {
        var session = SessionOf(p);
        var uri = p?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "textDocument missing");
        AddProgram(session, uri);
        var source = new StructuredText(server.TextOf(uri));
        return new JsonObject
        {
            ["locations"] = new JsonArray(source.StatementLines()
                .Select(line => (JsonNode?)new JsonObject
                {
                    ["range"] = LanguageServer.Range(line, 0, line, source.Lines[line].Length),
                    ["type"] = "line"
                }).ToArray())
        };
    }

    /// <summary>
    /// A line that is not a statement line moves to the next statement line. A running thread
    /// reaches the new breakpoint shortly after.
    /// </summary>
    private JsonNode SetBreakpoint(JsonNode? p)
    {
        var session = SessionOf(p);
        var spec = p?["spec"] ?? throw new RpcException(RpcException.InvalidParams, "spec missing");
        var uri = spec["text_document"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "text_document missing");
        var line = spec["line"]?.GetValue<int>() ?? 0;
        var statementLine = new StructuredText(server.TextOf(uri)).StatementLines().Cast<int?>().FirstOrDefault(l => l >= line) ?? line;
        AddProgram(session, uri);
        var id = _nextBreakpointId++;
        session.Breakpoints[id] = (uri, statementLine);
        if (!session.Suspended && session.Pending is null)
            Schedule(session, RunToBreakpoint);
        return new JsonObject { ["breakpointId"] = id };
    }

    private JsonNode ClearBreakpoint(JsonNode? p)
    {
        var session = SessionOf(p);
        var id = p?["breakpointId"]?.GetValue<int>() ?? throw new RpcException(RpcException.InvalidParams, "breakpointId missing");
        session.Breakpoints.Remove(id);
        return new JsonObject();
    }

    /// <summary>
    /// No conditions: run to the next breakpoint (or keep running when there is none). A "leave"
    /// or "call" condition with a document or range (step into/over): stop at the next statement
    /// line. "leave" with only a frame id (step out): stop at the next breakpoint or where the
    /// program moves to another document or starts its next cycle. Only "enter": stop at the start
    /// of an entered document or at a breakpoint. Documents named in conditions join the program.
    /// </summary>
    private JsonNode Resume(JsonNode? p)
    {
        var session = SessionOf(p);
        var conditions = (p?["suspense"] as JsonArray)?.OfType<JsonObject>().ToList() ?? [];
        foreach (var uri in conditions.Select(c => c["document"]?["uri"]?.GetValue<string>()).OfType<string>())
            AddProgram(session, uri);

        bool Has(JsonObject condition, string name) =>
            condition["events"] is JsonArray events && events.Any(e => e?.GetValue<string>() == name);

        Func<Session, (string Uri, int Line), int, bool> stopAt;
        if (conditions.Count == 0)
            stopAt = RunToBreakpoint;
        else if (conditions.Any(c => (Has(c, "leave") || Has(c, "call")) && (c["range"] is not null || c["document"] is not null)))
            stopAt = (_, _, _) => true;
        else if (conditions.Any(c => Has(c, "leave")))
            stopAt = (s, position, _) => HasBreakpoint(s, position)
                                         || s.Current is not { } current
                                         || position.Uri != current.Uri
                                         || position.Line <= current.Line;
        else
        {
            var entered = conditions.Where(c => Has(c, "enter")).Select(c => c["document"]?["uri"]?.GetValue<string>()).OfType<string>().ToHashSet();
            stopAt = (s, position, _) => HasBreakpoint(s, position)
                                         || entered.Contains(position.Uri) && position.Line == FirstLineOf(position.Uri);
        }

        session.Suspended = false;
        Schedule(session, stopAt);
        return new JsonObject();
    }

    private bool RunToBreakpoint(Session session, (string Uri, int Line) position, int step) => HasBreakpoint(session, position);

    private static bool HasBreakpoint(Session session, (string Uri, int Line) position) =>
        session.Breakpoints.Values.Any(b => b.Uri == position.Uri && b.Line == position.Line);

    private int FirstLineOf(string uri) => new StructuredText(server.TextOf(uri)).StatementLines().DefaultIfEmpty(-1).First();

    /// <summary>
    /// After RunDelayMilliseconds walks the statement lines after the current one, one full cycle at
    /// most, and suspends at the first where stopAt holds; with none the thread keeps running.
    /// </summary>
    private void Schedule(Session session, Func<Session, (string Uri, int Line), int, bool> stopAt)
    {
        session.Pending?.Dispose();
        session.Pending = new Timer(_ =>
        {
            lock (gate)
            {
                session.Pending?.Dispose();
                session.Pending = null;
                if (session.Closed || session.Suspended)
                    return;
                var positions = session.ProgramUris
                    .SelectMany(uri => new StructuredText(server.TextOf(uri)).StatementLines().Select(line => (Uri: uri, Line: line)))
                    .ToList();
                if (positions.Count == 0)
                    return;
                var start = session.Current is { } current ? positions.IndexOf(current) + 1 : 0;
                for (var step = 0; step < positions.Count; step++)
                {
                    var position = positions[(start + step) % positions.Count];
                    if (!stopAt(session, position, step))
                        continue;
                    Suspend(session, position);
                    return;
                }

                log.Write($"session {session.Id}: running, no stop ahead");
            }
        }, null, RunDelayMilliseconds, Timeout.Infinite);
    }

    private void Suspend(Session session, (string Uri, int Line) position)
    {
        session.Suspended = true;
        session.Current = position;
        session.FrameId++;
        var lineLength = new StructuredText(server.TextOf(position.Uri)).Lines.ElementAtOrDefault(position.Line)?.Length ?? 0;
        log.Write($"session {session.Id}: suspended at {position.Uri}:{position.Line}");
        server.SendNotification("debug/exec/didSuspend", new JsonObject
        {
            ["sessionId"] = session.Id,
            ["thread"] = new JsonObject
            {
                ["id"] = ThreadId,
                ["name"] = ThreadNameOf(position.Uri),
                ["topFrame"] = new JsonObject
                {
                    ["frameId"] = session.FrameId,
                    ["textDocument"] = new JsonObject { ["uri"] = position.Uri },
                    ["range"] = LanguageServer.Range(position.Line, 0, position.Line, lineLength)
                }
            },
            ["otherThreads"] = new JsonArray()
        });
    }

    /// <summary>
    /// The tasks are the components of Kind "Task" in the project file (*.galtenix) of the initialize
    /// root folder, read when the thread stops (the saved project is the one on the device). The name
    /// is that of the task whose ProgramLinks hold the instance name of the program with this file,
    /// else of the first task; without a project or a task it is "MainTask".
    /// </summary>
    private string ThreadNameOf(string uri)
    {
        try
        {
            var root = server.RootPath;
            var projectFile = root is not null && Directory.Exists(root) ? Directory.EnumerateFiles(root, "*.galtenix").FirstOrDefault() : null;
            var components = projectFile is null ? [] : (JsonNode.Parse(File.ReadAllText(projectFile))?["Components"] as JsonArray)?.OfType<JsonObject>().ToList() ?? [];
            var path = Path.GetFullPath(LanguageServer.UriToPath(uri) ?? string.Empty, root ?? "/");
            var program = components.FirstOrDefault(c => c["FileNames"] is JsonArray files
                && files.Any(f => string.Equals(Path.GetFullPath(f!.GetValue<string>(), root!), path, StringComparison.OrdinalIgnoreCase)))?["InstanceName"]?.GetValue<string>();
            var tasks = components.Where(c => c["Kind"]?.GetValue<string>() == "Task").ToList();
            var task = tasks.FirstOrDefault(t => t["ProgramLinks"] is JsonArray links
                && links.Any(l => string.Equals(l?.GetValue<string>(), program, StringComparison.OrdinalIgnoreCase))) ?? tasks.FirstOrDefault();
            return task?["Name"]?.GetValue<string>() ?? DefaultThreadName;
        }
        catch (Exception exception) when (exception is IOException or JsonException or InvalidOperationException or ArgumentException)
        {
            log.Write($"no task name from the project: {exception.Message}");
            return DefaultThreadName;
        }
    }

    private static void AddProgram(Session session, string uri)
    {
        if (uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && !session.ProgramUris.Contains(uri))
            session.ProgramUris.Add(uri);
    }

    private Session SessionOf(JsonNode? p)
    {
        var id = p?["sessionId"]?.GetValue<int>() ?? throw new RpcException(RpcException.InvalidParams, "sessionId missing");
        return _sessions.TryGetValue(id, out var session) ? session : throw new RpcException(RpcException.InvalidParams, $"unknown session {id}");
    }

    /// <summary>A child is found by the path in ident.project, a root by its declaration line.</summary>
    private Variable VariableOf(JsonNode? ident)
    {
        var uri = ident?["textDocument"]?["uri"]?.GetValue<string>() ?? throw new RpcException(RpcException.InvalidParams, "ident missing");
        var variables = VariablesOf(uri);
        if (ident["project"] is JsonValue project && project.TryGetValue<string>(out var path))
            return variables.TryGetValue(path, out var child) ? child : throw new RpcException(RpcException.InvalidParams, $"unknown value {path}");
        var line = ident["range"]?["start"]?["line"]?.GetValue<int>() ?? -1;
        var character = ident["range"]?["start"]?["character"]?.GetValue<int>() ?? -1;
        return variables.Values.Where(v => v.IsRoot && v.Line == line)
                   .OrderBy(v => v.Character == character ? 0 : 1).FirstOrDefault()
               ?? throw new RpcException(RpcException.InvalidParams, $"no value at {uri}:{line}");
    }

    private Dictionary<string, Variable> VariablesOf(string uri)
    {
        if (_variables.TryGetValue(uri, out var known) && !_stale.Contains(uri))
            return known;
        _stale.Remove(uri);
        var source = new StructuredText(server.TextOf(uri));
        var structs = source.StructTypes
            .Concat(server.Documents.Values.Where(d => d.Uri != uri).SelectMany(d => new StructuredText(d.Text).StructTypes))
            .GroupBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var variables = new Dictionary<string, Variable>(StringComparer.Ordinal);
        foreach (var declaration in source.Declarations)
            Build(uri, declaration.Name, declaration.Name, declaration.Type, declaration.InitialValue,
                declaration.Line, declaration.Character, declaration.Name.Length, structs, variables, 0);

        // Values written earlier survive an edit when the path and type stay the same.
        if (known is not null)
            foreach (var (path, variable) in variables)
                if (known.TryGetValue(path, out var old) && old.Type == variable.Type)
                {
                    variable.Value = old.Value;
                    variable.FixedValue = old.FixedValue;
                }

        _variables[uri] = variables;
        return variables;
    }

    private static Variable Build(string uri, string path, string label, string type, string? initialValue, int line,
        int character, int length, Dictionary<string, StructType> structs, Dictionary<string, Variable> all, int depth)
    {
        var variable = new Variable
        {
            Uri = uri, Path = path, Label = label, Type = type, Line = line, Character = character, Length = length
        };
        all[path] = variable;
        if (depth > 4)
            return variable;

        var array = Regex.Match(type, @"^ARRAY\s*\[\s*(-?\d+)\s*\.\.\s*(-?\d+)\s*\]\s*OF\s+(.+)$", RegexOptions.IgnoreCase);
        if (array.Success)
        {
            var low = int.Parse(array.Groups[1].Value, CultureInfo.InvariantCulture);
            var high = Math.Min(int.Parse(array.Groups[2].Value, CultureInfo.InvariantCulture), low + 63);
            var elementType = array.Groups[3].Value.Trim();
            var initial = initialValue?.Trim('[', ']', ' ').Split(',', StringSplitOptions.TrimEntries) ?? [];
            for (var index = low; index <= high; index++)
                variable.Children.Add(Build(uri, $"{path}[{index}]", $"[{index}]", elementType,
                    index - low < initial.Length ? initial[index - low] : null, line, character, length, structs, all, depth + 1));
            return variable;
        }

        if (structs.TryGetValue(type, out var structType))
        {
            foreach (var member in structType.Members)
                variable.Children.Add(Build(uri, $"{path}.{member.Name}", member.Name, member.Type, member.InitialValue,
                    line, character, length, structs, all, depth + 1));
            return variable;
        }

        variable.Value = initialValue is not null && TryNormalize(type, initialValue, out var value) ? value : DefaultValue(type);
        return variable;
    }

    private static JsonObject Items(IEnumerable<Variable> variables) =>
        new() { ["items"] = new JsonArray(variables.Select(v => (JsonNode?)Item(v)).ToArray()) };

    /// <summary>children, writable and readable are sent only when true: presence means true.</summary>
    private static JsonObject Item(Variable variable)
    {
        var ident = new JsonObject
        {
            ["textDocument"] = new JsonObject { ["uri"] = variable.Uri },
            ["range"] = LanguageServer.Range(variable.Line, variable.Character, variable.Line, variable.Character + variable.Length)
        };
        if (!variable.IsRoot)
            ident["project"] = variable.Path;
        var item = new JsonObject
        {
            ["ident"] = ident,
            ["hash"] = variable.Hash,
            ["label"] = variable.Label,
            ["detail"] = variable.Type,
            ["readable"] = true
        };
        if (variable.Children.Count > 0)
            item["children"] = true;
        else
        {
            item["writable"] = true;
            item["value"] = variable.Value;
        }

        if (variable.FixedValue is not null)
            item["fixedValue"] = variable.FixedValue;
        return item;
    }

    private static string DefaultValue(string type) => BaseType(type) switch
    {
        "BOOL" => "FALSE",
        "REAL" or "LREAL" => "0.0",
        "STRING" or "WSTRING" => "''",
        "TIME" => "T#0s",
        _ => "0"
    };

    private static string BaseType(string type) => Regex.Match(type, @"^[A-Za-z_]\w*").Value.ToUpperInvariant();

    /// <summary>
    /// BOOL takes TRUE/FALSE/1/0; the integer types their ranges (decimal or 16#hex); REAL and LREAL
    /// a number; every other type any text.
    /// </summary>
    private static bool TryNormalize(string type, string value, out string normalized)
    {
        normalized = value.Trim();
        var text = normalized;
        (decimal Min, decimal Max)? range = BaseType(type) switch
        {
            "SINT" => (sbyte.MinValue, sbyte.MaxValue),
            "USINT" or "BYTE" => (byte.MinValue, byte.MaxValue),
            "INT" => (short.MinValue, short.MaxValue),
            "UINT" or "WORD" => (ushort.MinValue, ushort.MaxValue),
            "DINT" => (int.MinValue, int.MaxValue),
            "UDINT" or "DWORD" => (uint.MinValue, uint.MaxValue),
            "LINT" => (long.MinValue, long.MaxValue),
            "ULINT" or "LWORD" => (ulong.MinValue, ulong.MaxValue),
            _ => null
        };
        switch (BaseType(type))
        {
            case "BOOL":
                if (text.Equals("TRUE", StringComparison.OrdinalIgnoreCase) || text == "1")
                    normalized = "TRUE";
                else if (text.Equals("FALSE", StringComparison.OrdinalIgnoreCase) || text == "0")
                    normalized = "FALSE";
                else
                    return false;
                return true;
            case "REAL" or "LREAL":
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var real))
                    return false;
                normalized = real.ToString("0.0###############", CultureInfo.InvariantCulture);
                return true;
        }

        if (range is not { } limits)
            return true;
        decimal number;
        if (text.StartsWith("16#", StringComparison.Ordinal)
            && ulong.TryParse(text[3..].Replace("_", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex))
            number = hex;
        else if (!decimal.TryParse(text.Replace("_", ""), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
            return false;
        if (number < limits.Min || number > limits.Max)
            return false;
        normalized = number.ToString(CultureInfo.InvariantCulture);
        return true;
    }
}
