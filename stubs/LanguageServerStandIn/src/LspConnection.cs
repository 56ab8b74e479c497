/*
 * Part of the stand-in for the "castle" language server (see Program.cs).
 * Reads and writes LSP frames: "Content-Length: N\r\n\r\n" followed by N bytes of UTF-8 JSON. Only
 * the Content-Length header is written; other header lines that arrive are skipped. Writes are
 * serialized by a lock, because suspension notifications are sent from timer threads while the
 * main loop answers requests. Log writes one line per event to stderr.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LanguageServerStandIn;

internal sealed class LspConnection(Stream input, Stream output, Log log)
{
    private const string ContentLength = "Content-Length:";
    private readonly Lock _writeLock = new();

    /// <summary>
    /// Returns the next message, or null when the input has ended. A frame whose body is not a
    /// JSON object is logged and skipped.
    /// </summary>
    public JsonObject? Read()
    {
        while (true)
        {
            int? length = null;
            while (true)
            {
                var line = ReadHeaderLine();
                if (line is null)
                    return null;
                if (line.Length == 0)
                    break;
                if (line.StartsWith(ContentLength, StringComparison.OrdinalIgnoreCase)
                    && int.TryParse(line[ContentLength.Length..].Trim(), out var value))
                    length = value;
            }

            if (length is not { } contentLength || contentLength < 0)
            {
                log.Write("frame without Content-Length skipped");
                continue;
            }

            var body = new byte[contentLength];
            var read = 0;
            while (read < contentLength)
            {
                var count = input.Read(body, read, contentLength - read);
                if (count == 0)
                    return null;
                read += count;
            }

            try
            {
                if (JsonNode.Parse(body) is JsonObject message)
                {
                    log.Write($"<- {Shorten(Encoding.UTF8.GetString(body))}");
                    return message;
                }
            }
            catch (JsonException exception)
            {
                log.Write($"bad JSON skipped: {exception.Message}");
                continue;
            }

            log.Write("frame body is not a JSON object, skipped");
        }
    }

    public void Write(JsonObject message)
    {
        var json = message.ToJsonString();
        var body = Encoding.UTF8.GetBytes(json);
        var header = Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n");
        lock (_writeLock)
        {
            output.Write(header);
            output.Write(body);
            output.Flush();
        }

        log.Write($"-> {Shorten(json)}");
    }

    /// <summary>
    /// Reads one header line byte by byte, so that no byte of the body is consumed; the line is
    /// returned without its "\r\n". Null means the input ended.
    /// </summary>
    private string? ReadHeaderLine()
    {
        var bytes = new List<byte>();
        while (true)
        {
            var value = input.ReadByte();
            if (value < 0)
                return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            if (value == '\n')
                return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            bytes.Add((byte)value);
        }
    }

    private static string Shorten(string text) => text.Length <= 400 ? text : text[..400] + "...";
}

internal sealed class Log
{
    private readonly Lock _lock = new();

    public void Write(string text)
    {
        var line = $"{DateTime.Now:HH:mm:ss.fff} castle: {text}";
        lock (_lock)
        {
            Console.Error.WriteLine(line);
        }
    }
}
