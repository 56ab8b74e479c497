/*
 * Hosts a language server child process and speaks its Content-Length framing over the process's
 * standard streams. SendMessage serializes an object and writes it behind a header.
 * BeginListenOutput starts a self-repeating loop in ReadMessage that reads one header line, one
 * blank line and one body per pass, then classifies the JSON as a response or a notification. The
 * _cancelled flag, set by Stop and cleared by BeginListenOutput, is checked by every read step:
 * once it is set the loop stops re-arming, and malformed or cut-off input yields nothing instead
 * of an exception.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using LanguageServerProxy.LanguageServerProtocol;
using LanguageServerProxy.Messages;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

internal sealed class LanguageServerProcess: ILanguageServerProcess, IDisposable
{
    /// <summary>
    /// The trailing space is part of the constant, so its length of 16 is exactly where the number
    /// starts when a header line is sliced in ReadContentLength.
    /// </summary>
    private const string Header = "Content-Length: ";
    private const int MaxInputBuffer = 8388608; // max 8MiB each message
    private const string LspNewLine = "\r\n";
    private readonly Process _process;
    private readonly IAgent<Exception> _errorHandler;
    private readonly CommandLineArguments _commandLineArguments;
    private readonly IAgent<LogMessage> _logAgent;
    /// <summary>
    /// Supplies the per-message buffers for header and body reads; each rented buffer is scoped by
    /// TaskEx.Using around a single read.
    /// </summary>
    private readonly ArrayPoolAgent<byte> _arrayPool;
    /// <summary>
    /// Default System.Text.Json options, so property names must match the message types' names
    /// exactly, case included; the same instance is used both to write and to read typed messages.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    /// <summary>
    /// Shared by Stop and the read loop; it ends the loop and turns malformed-input exceptions into
    /// None.
    /// </summary>
    private bool _cancelled;
    /// <summary>
    /// Serializes SendMessage: requests and notifications are sent from concurrent flows, and two
    /// writes must not interleave on the server's standard input.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    internal LanguageServerProcess(
        Process process,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        CommandLineArguments commandLineArguments,
        ArrayPoolAgent<byte> arrayPool
    )
    {
        _process = process;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _commandLineArguments = commandLineArguments;
        // Subscribed here and removed in Stop; these events only arrive once asynchronous reading
        // of standard error has been started on the process.
        _process.ErrorDataReceived += LogMessage;
        _arrayPool = arrayPool;
        _jsonSerializerOptions = new JsonSerializerOptions();
    }

    internal void BeginListenOutput(IAgent<ILanguageServerMessage> client)
    {
        // Clears the flag so the Finally step in ReadMessage keeps re-arming and the header checks
        // throw again on bad input.
        _cancelled = false;
        // ReadMessage is not awaited; it returns at once and keeps itself running by calling
        // itself again after each message.
        ReadMessage(client);
    }

    public async Task SendMessage<T>(T messageAsObject, CancellationToken token = default)
    {
        var json = JsonSerializer.Serialize(messageAsObject, _jsonSerializerOptions);
        // The length counts UTF-8 bytes, not characters: for {"a":"é"} the string has 9 characters
        // but the header says 10, because é takes two bytes.
        var messageString = $"{Header}{Encoding.UTF8.GetByteCount(json)}{LspNewLine}{LspNewLine}{json}";
        await _writeLock.WaitAsync(token);
        try
        {
            await _process.StandardInput.WriteAsync(messageString.AsMemory(), token);
            // Flushing pushes the message to the server now, instead of when the writer's buffer
            // happens to fill.
            await _process.StandardInput.FlushAsync(token);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Sets the flag before killing, so reads cut off by the kill return None quietly instead of
    /// reporting errors. Processes named "castle" are killed only when exactly one process with the
    /// current program's name is running. Failures from Kill or the process lookup go to the error
    /// handler, and the Process is disposed at the end.
    /// </summary>
    public Task Stop()
        => Some()
           .Tap(_ => _cancelled = true)
           .Tap(_ => _process.ErrorDataReceived -= LogMessage)
           .Tap(
               _ => TryCatch(
                   () => Some()
                         .Tap(_ => _process.Kill())
                         .Where(_ => Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length == 1)
                         .Map(_ => Process.GetProcessesByName("castle"))
                         .Tap(old => old.ForEach(oldProcess => oldProcess.Kill()))
               )
                              .MatchError(
                                  exception => _errorHandler.Send(exception)
                              )
           )
           .Tap(_ => _process.Dispose())
           .AsTask();

    /// <summary>
    /// Releases the Process handle only; unlike Stop, it neither kills the server nor stops the
    /// read loop.
    /// </summary>
    public void Dispose() => _process.Dispose();

    /// <summary>
    /// One pass reads the length, accepts only 0 to MaxInputBuffer, reads exactly that many bytes
    /// into a rented buffer and parses them. A body with result or error becomes a ResponseMessage.
    /// Otherwise a body with params becomes a NotificationMessage, which also covers a message
    /// carrying an id, a method and params. Any other body throws, and every exception goes to the
    /// error handler.
    /// </summary>
    private void ReadMessage(IAgent<ILanguageServerMessage> client)
        => TryCatch<Option<ILanguageServerMessage>>(async () => await ReadContentLength()
                                                                    .Bind(
                                                                        contentLength => Some()
                                                                                         .Where(
                                                                                             _ => contentLength is >= 0
                                                                                                 and <= MaxInputBuffer
                                                                                         )
                                                                                         .Bind(
                                                                                             _ => TaskEx
                                                                                               .Using(
                                                                                                   _arrayPool.Rent(
                                                                                                       contentLength
                                                                                                   ),
                                                                                                   rentedArray => Some()
                                                                                                                  .Tap(
                                                                                                                      _ => ReadBodyTo(
                                                                                                                          rentedArray,
                                                                                                                          contentLength
                                                                                                                      )
                                                                                                                  )
                                                                                                                  .Map(
                                                                                                                      _ => JsonSerializer
                                                                                                                          .Deserialize<
                                                                                                                              JsonElement>(
                                                                                                                              rentedArray.Buffer
                                                                                                                                         .AsSpan(
                                                                                                                                             0,
                                                                                                                                             contentLength
                                                                                                                                         ),
                                                                                                                              default(JsonSerializerOptions)
                                                                                                                          )
                                                                                                                  )
                                                                                                                  .Bind(
                                                                                                                      element => IsResponseMessage(
                                                                                                                          element
                                                                                                                      )
                                                                                                                          ? Some<ILanguageServerMessage>(
                                                                                                                              JsonSerializer
                                                                                                                                  .Deserialize<
                                                                                                                                      ResponseMessage>(
                                                                                                                                      element,
                                                                                                                                      _jsonSerializerOptions
                                                                                                                                  )!
                                                                                                                          )
                                                                                                                          : IsNotificationMessage(
                                                                                                                              element
                                                                                                                          )
                                                                                                                              ? Some<
                                                                                                                                    ILanguageServerMessage>(
                                                                                                                                    JsonSerializer
                                                                                                                                        .Deserialize<
                                                                                                                                            NotificationMessage>(
                                                                                                                                            element,
                                                                                                                                            _jsonSerializerOptions
                                                                                                                                        )!
                                                                                                                                )
                                                                                                                              : throw new
                                                                                                                                    InvalidOperationException()
                                                                                                                  )
                                                                                               )
                                                                                         )
                                                                    )
                                                                    .Tap(message => client.Send(message))
            )
            .OnFailure(
                exception => _errorHandler.Send(exception)
            )
            .Finally(
                () =>
                {
                    // Runs after success and failure alike, so one bad frame does not end
                    // listening; the next read starts only after this one has finished.
                    if (!_cancelled)
                        ReadMessage(client);
                }
            );

    /// <summary>
    /// TryGetProperty is true even when the value is JSON null, so {"id":1,"result":null} still
    /// counts as a response.
    /// </summary>
    private static bool IsResponseMessage(JsonElement element)
        => element.TryGetProperty("result", out _) || element.TryGetProperty("error", out _);

    /// <summary>
    /// Checked only after IsResponseMessage has failed, so a body holding both params and result is
    /// treated as a response.
    /// </summary>
    private static bool IsNotificationMessage(JsonElement element) => element.TryGetProperty("params", out _);

    private void LogMessage(object sender, DataReceivedEventArgs args)
    {
        // Standard error lines are dropped unless LSP logging is on. The null Data that arrives
        // when the stream closes is logged as "Empty".
        if (_commandLineArguments.IsWithLspLog)
            _logAgent.Send(new LogMessage(args?.Data ?? "Empty"));
    }

    /// <summary>
    /// Expects exactly "Content-Length: N\r\n" followed by a line that is only "\r\n", so any extra
    /// header line fails the separator check. For "Content-Length: 42\r\n" the slice [16..^2] gives
    /// "42". The returned value is the parsed length, and the separator read only has to succeed.
    /// </summary>
    private Task<Option<int>> ReadContentLength()
        => TaskEx.Using(
            _arrayPool.Rent(128),
            rentedArray => OptionExtensions.Bind(
                ReadHeaderLineTo(rentedArray)
                    .Bind(
                        line => line.StartsWith(Header, StringComparison.Ordinal) && line.EndsWith(LspNewLine)
                            ? ParseContentLength(line[Header.Length..^2])
                            : NoneIfCancelled<int>()
                    ),
                contentLength => ReadHeaderLineTo(rentedArray)
                    .Bind(
                        separatorLine => separatorLine.Equals(LspNewLine) ? Some(contentLength) : NoneIfCancelled<int>()
                    )
            )
        );

    /// <summary>
    /// Reads one byte at a time from the raw stream so it never consumes bytes past the newline.
    /// Those bytes belong to the body, which ReadBodyTo reads from the same stream, and using the
    /// raw stream keeps byte counts in step with Content-Length.
    /// </summary>
    private async Task<Option<string>> ReadHeaderLineTo(RentedArray<byte> rentedArray)
    {
        var readByteOffset = 0;
        do
        {
            // Checked before each byte, so after Stop a pending header read gives None at the next
            // byte instead of waiting for more input.
            if (_cancelled)
                return None;
            var byteCount = await _process.StandardOutput.BaseStream.ReadAsync(
                rentedArray.Buffer.AsMemory(readByteOffset, 1)
            );
            // A stream that ends before any byte of a line has been read gives None. If it ends
            // partway through a line, that is an error.
            if (byteCount == 0)
            {
                // The server has exited: the loop stops re-arming instead of spinning on an
                // ended stream.
                _cancelled = true;
                if (readByteOffset != 0)
                    throw new InvalidOperationException();
                return None;
            }
            if (rentedArray.Buffer[readByteOffset] == '\n')
                return Some(Encoding.ASCII.GetString(rentedArray.Buffer, 0, readByteOffset + 1));
            readByteOffset++;
        }
        while (readByteOffset != rentedArray.Buffer.Length);
        // A header line longer than the rented buffer is rejected rather than truncated.
        throw new InvalidOperationException();
    }

    /// <summary>
    /// The minimum equals the slice length, so the read fills exactly contentLength bytes. With
    /// throwOnEndOfStream false, an early end of stream returns a smaller count, which the If step
    /// turns into an exception. The rented buffer may be longer than contentLength, which is why
    /// the deserializer is given only the first contentLength bytes.
    /// </summary>
    private Task ReadBodyTo(RentedArray<byte> rentedArray, int contentLength)
        => Some()
           .Map(
               _ => _process.StandardOutput.BaseStream
                            .ReadAtLeastAsync(rentedArray.Buffer.AsMemory(0, contentLength), contentLength, false)
                            .AsTask()
           )
           .If(
               byteCount => byteCount != contentLength,
               _ => throw new InvalidOperationException()
           )
           .Ignore();

    /// <summary>
    /// int.TryParse accepts a sign and surrounding spaces, so "-5" parses to -5; the range check in
    /// ReadMessage then rejects it.
    /// </summary>
    private Option<int> ParseContentLength(string contentLength)
        => int.TryParse(contentLength, out var value) ? Some(value) : NoneIfCancelled<int>();

    /// <summary>
    /// Bad input throws only while running. After Stop, garbage from a dying process ends the read
    /// with None instead of raising an error.
    /// </summary>
    private Option<T> NoneIfCancelled<T>()
        => _cancelled ? None : throw new InvalidOperationException();
}
