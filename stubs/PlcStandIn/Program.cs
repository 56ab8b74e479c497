/*
 * Stand-in for the PLC device. It is not the device: a small JSON-RPC 2.0 server over HTTP on
 * 127.0.0.1 that answers the methods PlcCommunicationLibrary sends (see the header of
 * PlcCommunicationLibrary/src/Domain/BasePLCCommunicationSession.cs, BaseFilesService and
 * BaseDebugService): login/logout, getinfo, getappstate, run, stop, getautorun/setautorun,
 * getappinfo, setappoption/getappoption, wink, upload/uploadchunk, download/downloadchunk and the
 * debug methods. Uploaded files are kept in <folder>/files, the application state it reports
 * (running, autorun, project id and revision, options, tasks) in <folder>/state.json. An uploaded JSON
 * file holding "ProjectID" (and "ProjectRevision", "ProjectName") sets the project the
 * application information reports; the TASK declarations of the .st files in an uploaded .zip
 * (the built application.zip) are the tasks the debug process information lists.
 *
 * Usage: PlcStandIn [port] [--dir folder] [--user name --password pw]
 *                   [--model m] [--version v] [--modification m] [--target-id id] [--target-version v]
 *                   [--session-timeout seconds]
 * Port defaults to 8090, the folder to <temp>/PlcStandIn. Without --user/--password any
 * non-empty credentials are accepted. A session no call has used for the session timeout (60 s by
 * default) ends. Error codes: 7 wrong state, 10 wrong credentials, 12 unknown session,
 * -32601 unknown method.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace PlcStandIn;

internal static class Program
{
    private const int ChunkSize = 4096;
    private const int MaxFileSize = 64 * 1024 * 1024;
    private static int SessionTimeoutSeconds = 60;
    private const int WrongState = 7, WrongCredentials = 10, WrongSession = 12, UnknownMethod = -32601;

    private static readonly Dictionary<string, string> Options = new();
    private static readonly Dictionary<int, DateTime> Sessions = new();
    private static readonly Dictionary<int, (string? Source, int Line, string? Entry)> BreakPoints = new();
    private static readonly Dictionary<string, byte[]> Variables = new();
    private static int _lastBreakPointId;
    private static bool _debugging, _suspended;
    private static int _stopReason;
    private static (string? Source, int Line) _location;

    private static string _filesFolder = "";
    private static string _stateFile = "";
    private static State _state = new();

    private sealed class State
    {
        public bool Running { get; set; }
        public bool Autorun { get; set; }
        public string? ProjectID { get; set; }
        public string? ProjectRevision { get; set; }
        public string? ProjectName { get; set; }
        public Dictionary<string, string> AppOptions { get; set; } = new();
        public List<string> Tasks { get; set; } = new();
    }

    private sealed class RpcError(int code, string message) : Exception(message)
    {
        public int Code { get; } = code;
    }

    public static async Task Main(string[] args)
    {
        var port = 8090;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("--") && i + 1 < args.Length) Options[args[i][2..]] = args[++i];
            else if (int.TryParse(args[i], out var p)) port = p;
        }

        if (Options.TryGetValue("session-timeout", out var timeout)) SessionTimeoutSeconds = int.Parse(timeout);
        var folder = Path.GetFullPath(Options.GetValueOrDefault("dir") ?? Path.Combine(Path.GetTempPath(), "PlcStandIn"));
        _filesFolder = Directory.CreateDirectory(Path.Combine(folder, "files")).FullName;
        _stateFile = Path.Combine(folder, "state.json");
        if (File.Exists(_stateFile)) _state = JsonSerializer.Deserialize<State>(File.ReadAllText(_stateFile)) ?? new State();
        // As after power-up: the application runs only when autorun is on.
        _state.Running = _state.Autorun && HasApplication();

        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; listener.Stop(); };
        Console.WriteLine($"PLC stand-in listening on http://127.0.0.1:{port}/, files in {_filesFolder}");

        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) when (!listener.IsListening) { break; }
            await Answer(context);
        }
    }

    /// <summary>
    /// One request, one reply: {"jsonrpc":"2.0","id":…,"result":{…}} or …"error":{"code":n,"message":…}.
    /// </summary>
    private static async Task Answer(HttpListenerContext context)
    {
        var reply = new JsonObject { ["jsonrpc"] = "2.0" };
        string method = "?";
        try
        {
            // A body that is not JSON, or that has no "method", gets error -32602 here. JSON-RPC
            // 2.0 uses -32700 for parse errors and -32600 for invalid requests, and the "jsonrpc"
            // member of the request is not checked.
            using var request = await JsonDocument.ParseAsync(context.Request.InputStream);
            // A batch, which JSON-RPC 2.0 sends as an array of requests, is not answered request
            // by request. The first property lookup on an array root throws
            // InvalidOperationException, so the whole batch gets one -32602 error with no id.
            var root = request.RootElement;
            // A request without "id" still gets a reply, and that reply has no "id" member at all.
            // JSON-RPC 2.0 sends no reply to a notification, and it puts "id": null in an error
            // reply whose id is unknown.
            if (root.TryGetProperty("id", out var id)) reply["id"] = JsonNode.Parse(id.GetRawText());
            method = root.GetProperty("method").GetString() ?? "";
            // Only positional params are read. A params object, which JSON-RPC 2.0 also allows,
            // counts as no arguments. Every method but login and getinfo then fails the session
            // check with error 12, and login fails with -32602.
            var args = root.TryGetProperty("params", out var p) && p.ValueKind == JsonValueKind.Array
                ? p.EnumerateArray().ToArray() : [];
            reply["result"] = Call(method, args);
            Console.WriteLine($"{method}: ok");
        }
        catch (RpcError e)
        {
            reply["error"] = new JsonObject { ["code"] = e.Code, ["message"] = e.Message };
            Console.WriteLine($"{method}: error {e.Code} {e.Message}");
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException or FormatException or IndexOutOfRangeException)
        {
            reply["error"] = new JsonObject { ["code"] = -32602, ["message"] = e.Message };
            Console.WriteLine($"{method}: bad request {e.Message}");
        }

        var body = Encoding.UTF8.GetBytes(reply.ToJsonString());
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = body.Length;
        await context.Response.OutputStream.WriteAsync(body);
        context.Response.Close();
    }

    private static JsonObject Call(string method, JsonElement[] args)
    {
        switch (method)
        {
            case "login": return Login(args[0].GetString(), args[1].GetString());
            case "getinfo":
                return new JsonObject
                {
                    ["model"] = Options.GetValueOrDefault("model") ?? "PLC stand-in",
                    ["version"] = Options.GetValueOrDefault("version") ?? "1.0.0",
                    ["hostname"] = "plc-standin",
                    ["application_status"] = _state.Running ? "start" : "stop",
                    ["modification"] = Options.GetValueOrDefault("modification") ?? ""
                };
        }

        CheckSession(args);
        switch (method)
        {
            case "logout": Sessions.Remove(args[0].GetInt32()); return Success();
            case "getappstate": return Success(new() { ["State"] = _state.Running ? 1 : 0 });
            case "getautorun": return Success(new() { ["AutorunStatus"] = _state.Autorun ? 1 : 0 });
            case "setautorun": _state.Autorun = args[1].GetInt32() != 0; Save(); return Success();
            case "run":
                if (!HasApplication()) throw new RpcError(WrongState, "No application on the device");
                _state.Running = true; Save(); return Success();
            case "stop": _state.Running = _debugging = _suspended = false; Save(); return Success();
            case "getappinfo":
                return Success(new()
                {
                    ["TargetName"] = Options.GetValueOrDefault("model") ?? "PLC stand-in",
                    ["TargetID"] = Options.GetValueOrDefault("target-id") ?? "",
                    ["TargetVersion"] = Options.GetValueOrDefault("target-version") ?? "",
                    ["DeviceID"] = "plc-standin",
                    ["SerialNumber"] = "0",
                    ["ProjectName"] = _state.ProjectName,
                    ["ProjectID"] = _state.ProjectID,
                    ["ProjectRevision"] = _state.ProjectRevision,
                    ["ProjectExtraInformation"] = ""
                });
            case "setappoption": _state.AppOptions[args[1].GetString()!] = args[2].GetString() ?? ""; Save(); return Success();
            case "getappoption": return Success(new() { ["value"] = _state.AppOptions.GetValueOrDefault(args[1].GetString()!) ?? "" });
            case "wink": Console.WriteLine("*wink*"); return Success();
            case "upload": return Upload(args[2].GetString(), Convert.FromBase64String(args[1].GetString()!), 0, -1);
            case "uploadchunk":
                if (args[3].GetInt32() < 0) return Success(new() { ["chunk_size"] = ChunkSize });
                return Upload(args[2].GetString(), Convert.FromBase64String(args[1].GetString()!), args[3].GetInt32(), args[4].GetInt32());
            case "download": return Download(args[1].GetString(), 0, int.MaxValue);
            case "downloadchunk": return Download(args[1].GetString(), args[2].GetInt32(), ChunkSize);
            default: return Debug(method, args);
        }
    }

    private static JsonObject Login(string? user, string? password)
    {
        var expectedUser = Options.GetValueOrDefault("user");
        var expectedPassword = Options.GetValueOrDefault("password");
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)
            || (expectedUser is not null && user != expectedUser) || (expectedPassword is not null && password != expectedPassword))
            throw new RpcError(WrongCredentials, "Wrong user or password");

        RemoveExpiredSessions();
        int id;
        do id = Random.Shared.Next(1, int.MaxValue); while (Sessions.ContainsKey(id));
        Sessions[id] = DateTime.UtcNow;
        return new JsonObject { ["id"] = id, ["timeout"] = SessionTimeoutSeconds };
    }

    private static void CheckSession(JsonElement[] args)
    {
        RemoveExpiredSessions();
        if (args.Length == 0 || args[0].ValueKind != JsonValueKind.Number || !Sessions.ContainsKey(args[0].GetInt32()))
            throw new RpcError(WrongSession, "Unknown session");
        Sessions[args[0].GetInt32()] = DateTime.UtcNow;
    }

    private static void RemoveExpiredSessions()
    {
        foreach (var expired in Sessions.Where(s => DateTime.UtcNow - s.Value > TimeSpan.FromSeconds(SessionTimeoutSeconds)).ToList())
            Sessions.Remove(expired.Key);
    }

    /// <summary>
    /// Writes data at offset into the named file (size -1: the data is the whole file). The reply
    /// texts are the ones BaseFilesService knows: "Success", "Too big file size", "File access error".
    /// </summary>
    private static JsonObject Upload(string? name, byte[] data, int offset, int size)
    {
        if (size > MaxFileSize || data.Length > MaxFileSize) return Result("Too big file size");
        var path = FilePath(name);
        if (path is null) return Result("File access error");
        try
        {
            using (var file = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.Position = offset;
                file.Write(data);
            }
            if (size < 0 || offset + data.Length >= size) OnFileComplete(path);
        }
        catch (IOException)
        {
            return Result("File access error");
        }
        return Success(new() { ["chunk_size"] = ChunkSize });
    }

    /// <summary>
    /// Offset -1 asks for chunk and file size; otherwise up to count bytes from offset as Base64.
    /// </summary>
    private static JsonObject Download(string? name, int offset, int count)
    {
        var path = FilePath(name);
        if (path is null || !File.Exists(path)) return Result("File not exists");
        var bytes = File.ReadAllBytes(path);
        if (offset < 0) return Success(new() { ["chunk_size"] = ChunkSize, ["file_size"] = bytes.Length });
        var start = Math.Min(offset, bytes.Length);
        var part = bytes.AsSpan(start, Math.Min(count, bytes.Length - start));
        return Success(new() { ["binary_0"] = Convert.ToBase64String(part), ["chunk_size"] = ChunkSize });
    }

    /// <summary>
    /// A simulated debugger: breakpoints and variables are kept in memory; a step suspends the
    /// task at the last breakpoint set, a resume suspends it there again while breakpoints exist.
    /// </summary>
    private static JsonObject Debug(string method, JsonElement[] args)
    {
        switch (method)
        {
            case "startdebug":
                if (!HasApplication()) throw new RpcError(WrongState, "No application on the device");
                _debugging = true; return Success();
            case "stopdebug": _debugging = _suspended = false; return Success();
            case "getprocessinfo":
                var frames = new JsonArray();
                if (_suspended) frames.Add(new JsonObject { ["FrameID"] = 0, ["Source"] = _location.Source, ["Line"] = _location.Line });
                var tasks = _state.Tasks.Select((name, i) => (JsonNode)new JsonObject
                    { ["Id"] = i + 1, ["TaskName"] = name, ["ReasonOfStop"] = _suspended && i == 0 ? _stopReason : 0, ["Frames"] = i == 0 ? frames : new JsonArray() });
                return Success(new()
                {
                    ["ProcessInformation"] = new JsonObject { ["Status"] = _suspended ? 2 : _state.Running ? 1 : 0, ["Tasks"] = new JsonArray(tasks.ToArray()) }
                });
            case "setbreakpointbypos":
                BreakPoints[++_lastBreakPointId] = (args[1].GetString(), args[2].GetInt32(), null);
                return Success(new() { ["BreakPointID"] = _lastBreakPointId });
            case "setbreakpointbyname":
                BreakPoints[++_lastBreakPointId] = (null, 0, args[1].GetString());
                return Success(new() { ["BreakPointID"] = _lastBreakPointId });
            case "resetbreakpoint":
                return BreakPoints.Remove(args[1].GetInt32()) ? Success() : Result("Breakpoint not found");
            case "debugstep":
                if (!_debugging) throw new RpcError(WrongState, "Debugging is not started");
                var step = args[1].GetInt32();
                _suspended = step <= 2 || BreakPoints.Count > 0;
                _stopReason = step <= 2 ? 2 : 1;
                if (BreakPoints.Count > 0) _location = (BreakPoints.Values.Last().Source ?? BreakPoints.Values.Last().Entry, BreakPoints.Values.Last().Line);
                return Success();
            case "getvalidbreakpoints":
                var file = FilePath(args[1].GetString());
                var places = new JsonArray();
                if (file is not null && File.Exists(file))
                {
                    var lines = File.ReadAllLines(file);
                    for (var i = 0; i < lines.Length; i++)
                        if (!string.IsNullOrWhiteSpace(lines[i])) places.Add(new JsonObject { ["Source"] = args[1].GetString(), ["Line"] = i + 1 });
                }
                return Success(new() { ["PossibleBPplaces"] = places });
            case "getdebugvariables":
                var variables = new JsonArray();
                foreach (var name in args[2].EnumerateArray().Select(x => x.GetString() ?? ""))
                    variables.Add(new JsonObject { ["Name"] = name, ["Value"] = Variables.TryGetValue(name, out var v) ? ValueText(v) : null, ["HasFields"] = false });
                return Success(new() { ["Variables"] = variables });
            case "debuggetonevariable":
                return Variables.TryGetValue(args[1].GetString() ?? "", out var value)
                    ? Success(new() { ["binary_0"] = Convert.ToBase64String(value) })
                    : Result("Variable not found");
            case "debugsetonevariable":
                Variables[args[1].GetString() ?? ""] = Convert.FromBase64String(args[2].GetString() ?? "");
                return Success();
            default:
                throw new RpcError(UnknownMethod, $"Method not found: {method}");
        }
    }

    /// <summary>
    /// A value of up to 8 bytes reads as a little-endian unsigned number, a longer one as Base64.
    /// </summary>
    private static string ValueText(byte[] value)
    {
        if (value.Length > 8) return Convert.ToBase64String(value);
        ulong number = 0;
        for (var i = value.Length - 1; i >= 0; i--) number = (number << 8) | value[i];
        return number.ToString();
    }

    /// <summary>
    /// A file name without folders, inside the files folder; null for anything else.
    /// </summary>
    private static string? FilePath(string? name) =>
        string.IsNullOrWhiteSpace(name) || Path.GetFileName(name) != name || name is "." or ".."
            ? null : Path.Combine(_filesFolder, name);

    private static bool HasApplication() => Directory.EnumerateFiles(_filesFolder).Any();

    /// <summary>
    /// An uploaded JSON object with "ProjectID" tells which project the application belongs to; an
    /// uploaded zip, which tasks it runs ("TASK name" lines of its .st files).
    /// </summary>
    private static void OnFileComplete(string path)
    {
        Console.WriteLine($"stored {Path.GetFileName(path)} ({new FileInfo(path).Length} bytes)");
        try
        {
            if (path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                using var zip = ZipFile.OpenRead(path);
                _state.Tasks = zip.Entries.Where(e => e.FullName.EndsWith(".st", StringComparison.OrdinalIgnoreCase))
                    .SelectMany(e => Regex.Matches(new StreamReader(e.Open()).ReadToEnd(), @"^\s*TASK\s+(\w+)", RegexOptions.Multiline))
                    .Select(m => m.Groups[1].Value).Distinct().ToList();
                Console.WriteLine($"tasks: {string.Join(", ", _state.Tasks)}");
                Save();
            }
            else if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject project && project["ProjectID"] is JsonValue projectId)
            {
                _state.ProjectID = projectId.ToString();
                _state.ProjectRevision = project["ProjectRevision"]?.ToString();
                _state.ProjectName = project["ProjectName"]?.ToString();
                Save();
            }
        }
        catch (Exception e) when (e is JsonException or InvalidDataException)
        {
            // Not a project description or application; the file is kept as it is.
        }
    }

    private static void Save() => File.WriteAllText(_stateFile, JsonSerializer.Serialize(_state));

    private static JsonObject Result(string text) => new() { ["result"] = text };

    private static JsonObject Success(JsonObject? fields = null)
    {
        var result = fields ?? new JsonObject();
        result["result"] = "Success";
        return result;
    }
}
