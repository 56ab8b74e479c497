/*
 * Uploads files or in-memory data to the controller and downloads files from it, sending each
 * request as a POST to the session's connection point. Each operation first checks that the
 * session is usable, then sends a probe call with offset -1 whose reply's chunk_size decides
 * between a piece-by-piece transfer and a single whole-file call. Server result strings are mapped
 * to typed exceptions, and any OperationCanceledException becomes CommunicationTimeoutException.
 * Progress is reported as a percentage from 0 to 100 through the caller's IProgress.
 */
using System.Buffers.Text;
using System.Net.Http.Json;

namespace PlcCommunicationLibrary.Domain.FileService;

/// <summary>
/// Every method reads the session's HttpClient, connection point and id on each request, and builds
/// request bodies through BasePLCCommunicationSession.MakeContentWithArray, so a session of another
/// type yields a null body.
/// </summary>
internal class BaseFilesService : IBaseFilesService
{
    /// <summary>
    /// Keeps the session it is given; nothing is opened or checked here, because each public method
    /// checks the session itself before any request.
    /// </summary>
    public BaseFilesService(IBasePLCCommunicationSession _session)
    {
        this.Session = _session;
    }

    private IBasePLCCommunicationSession Session { get; init; }

    /// <summary>
    /// Sends a local file, in chunks when the probe reports a positive chunk_size and otherwise as
    /// one base64 string, and throws typed exceptions for missing files, server refusals and
    /// cancellation.
    /// </summary>
    public async Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancellation)
    {
        // A session with an empty connection point, no HttpClient or a zero session id is rejected
        // before any request is made.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null || Session?.SessionId == 0)
        {
            throw new Public.Exceptions.WrongSessionException();
        }

        if (string.IsNullOrEmpty(filename))
        {
            throw new Public.Exceptions.WrongInputDataException(Properties.Strings.PlcCommNullOrEmptyFilenameExceptionMessage);
        }

        if (!File.Exists(filename))
        {
            throw new Public.Exceptions.FileNotExistsException(filename);
        }

        bool UseChunk = false;
        int ChunkSize = default;
        try
        {
            var fileinfo = new FileInfo(filename);
            // The probe sends "no" in place of data and -1 as offset, with the file's name and
            // length, so the server can answer with the chunk size it accepts for this file.
            using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"uploadchunk", [Session?.SessionId ?? 0, "no", Path.GetFileName(filename), -1, (int)fileinfo.Length]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
            CallResult? Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
            // A reply without chunk_size gives -1, which selects the whole-file upload below.
            ChunkSize = Chunk?.result?.chunk_size ?? -1;
            UseChunk = ChunkSize > 0;
        }
        catch (Exception ex)
        {
            // Only cancellation escapes the probe; any other failure is swallowed, leaving
            // UseChunk false so the whole-file path is used.
            if (ex is OperationCanceledException)
            {
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
        }

        try
        {
            if (UseChunk)
            {
                using var FileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
                int FileSize = (int)FileStream.Length;
                // The buffer is far larger than the chunk, because base64 encoding in place needs
                // about 4/3 of the input length, e.g. 4096 bytes become 5464.
                var fileLoadBuffer = new byte[ChunkSize * 8];
                await (Task.Run(async () =>
                {
                    int AtFilePosition = 0;
                    // Chunks are sent until the whole file is, so a smaller chunk size in a reply
                    // only adds chunks.
                    while (AtFilePosition < FileSize)
                    {
                        // The last chunk shrinks to what remains, e.g. after 8192 of 10000 bytes
                        // it becomes 1808.
                        ChunkSize = ((FileSize - AtFilePosition) < ChunkSize) ? (FileSize - AtFilePosition) : ChunkSize;
                        await FileStream.ReadAsync(fileLoadBuffer.AsMemory(0, ChunkSize), cancellation);
                        // The chunk's bytes at the buffer start are replaced by their base64 UTF-8
                        // form; Base64Size is how many of those bytes are sent as the data string.
                        Base64.EncodeToUtf8InPlace(fileLoadBuffer.AsSpan(), ChunkSize, out int Base64Size);
                        // Each chunk is sent with its starting offset and the full file size, so
                        // the server can place it within the file.
                        using var response = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray("uploadchunk", [Session?.SessionId ?? 0, System.Text.Encoding.UTF8.GetString(fileLoadBuffer, 0, Base64Size), Path.GetFileName(filename), AtFilePosition, FileSize]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
                        AtFilePosition += ChunkSize;
                        CallResult? Chunk = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
                        string Result = Chunk?.result?.result ?? "nothing";
                        if (Result == "Too big file size") throw new Public.Exceptions.TooBigSizeException();
                        if (Result == "File access error") throw new Public.Exceptions.FileLockedException(Path.GetFileName(filename));
                        else if (Result != "Success") throw new Public.Exceptions.WrongSessionException();
                        // The server may give a new chunk size in its reply; without one the
                        // current size is kept.
                        ChunkSize = Chunk?.result?.chunk_size ?? ChunkSize;
                        // Progress follows the stream's read position, e.g. 8192 of 10000 bytes
                        // reports 81.
                        progress.Report(Convert.ToInt32(100 * FileStream.Position / FileStream.Length));
                    }
                }, cancellation) ?? throw new Public.Exceptions.CommunicationException("Task run wrong"));
            }
            else
            {
                // Without chunking the whole file is read into memory and sent in one "upload"
                // call.
                using var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
                ulong FileSize = (ulong)stream.Length;
                var fileLoadBuffer = new byte[stream.Length * 8];
                await stream.ReadAsync(fileLoadBuffer, 0, (int)FileSize, cancellation);
                // Progress is left below 50 until the reply, since the read and encode step only
                // covers the first half of the reported range.
                progress.Report(49);

                // The first FileSize bytes of the buffer are encoded in place, and Base64Size
                // gives the length of the resulting text, e.g. 10 bytes give 16.
                Base64.EncodeToUtf8InPlace(fileLoadBuffer.AsSpan(), (int)FileSize, out int Base64Size);
                using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"upload", [Session?.SessionId ?? 0, System.Text.Encoding.UTF8.GetString(fileLoadBuffer, 0, Base64Size), Path.GetFileName(filename)]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
                var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
                // A reply without a result string becomes "nothing", which falls through to
                // WrongSessionException like any other unknown answer.
                string Result = Chunk?.result?.result ?? "nothing";
                if (Result == "Too big file size") throw new Public.Exceptions.TooBigSizeException();
                if (Result == "File access error") throw new Public.Exceptions.FileLockedException(Path.GetFileName(filename));
                else if (Result == "Success") return;
                else throw new Public.Exceptions.WrongSessionException();
            }           
        }
        catch (Exception ex)
        {
            // Cancellation, including HttpClient timeouts that surface as TaskCanceledException,
            // is reported as a communication timeout; all other exceptions pass through unchanged.
            if (ex is OperationCanceledException)
            {
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Returns the remote file's bytes, collected chunk by chunk when the probe reports a positive
    /// chunk_size and otherwise taken from a single "download" reply.
    /// </summary>
    public async Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null || Session?.SessionId == 0)
        {
            throw new Public.Exceptions.WrongSessionException();
        }

        bool UseChunk = false;
        int ChunkSize = 1024;
        int FileSize = 0;
        // Progress starts at 0 before the probe, so the caller sees activity even if the probe is
        // slow.
        progress.Report(0);

        try
        {
            // The probe asks for offset -1, which returns the chunk size and the file size rather
            // than data.
            using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"downloadchunk", [Session?.SessionId ?? 0, filename, -1]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
            var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
            if ((Chunk?.result?.result ?? "") == "File not exists") throw new Public.Exceptions.FileNotExistsException(filename);
            ChunkSize = Chunk?.result?.chunk_size ?? -1;
            // If the reply lacks file_size, FileSize is -1 and the chunked loop below does not run
            // at all.
            FileSize = Chunk?.result?.file_size ?? -1;
            UseChunk = ChunkSize > 0;
        }
        catch (Exception ex) 
        {
            // The probe's catch swallows everything except this and cancellation, so a missing
            // file must be rethrown explicitly.
            if (ex is Public.Exceptions.FileNotExistsException) throw;
            if (ex is OperationCanceledException)
            {
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
        }

        try
        {
            int DownloadFileSize = 0;
            byte[] DownLoadResult = [];
            if (UseChunk)
            {
                // Each request asks for data starting at the number of bytes already received, so
                // the offset advances by the length of every decoded chunk.
                while (DownloadFileSize < FileSize)
                {
                    using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"downloadchunk", [Session?.SessionId ?? 0, filename, DownloadFileSize]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
                    var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);

                    string Result = Chunk?.result?.result ?? "nothing";
                    if (Result == "Success")
                    {
                        var BackData = Convert.FromBase64String(Chunk?.result?.binary_0 ?? throw new Public.Exceptions.CommunicationException(Properties.Strings.PlcCommExecuteCommandExceptionMessageBadData));
                        // The first chunk allocates the result array exactly, and later chunks
                        // grow it by their length before copying at the current offset.
                        if (DownloadFileSize == 0) DownLoadResult = new byte[BackData.Length];
                        else Array.Resize(ref DownLoadResult, (DownLoadResult?.Length ?? 0) + BackData.Length);
                        Buffer.BlockCopy(BackData, 0, DownLoadResult, DownloadFileSize, BackData.Length);
                        DownloadFileSize += BackData.Length;
                        // Progress is the share of FileSize received, e.g. 3000 of 12000 bytes
                        // reports 25.
                        progress.Report((int)((100L * DownloadFileSize) / FileSize));

                        ChunkSize = Chunk?.result?.chunk_size ?? ChunkSize;
                    }
                    else if (Result == "File not exists")
                    {
                        throw new Public.Exceptions.FileNotExistsException(filename);
                    }
                    else
                    {
                        throw new Public.Exceptions.WrongSessionException();
                    }
                }
                // Only the chunked path returns here; the non-chunked path returns inside its
                // Success branch.
                return await Task.FromResult(DownLoadResult ?? throw new Public.Exceptions.CommunicationException(Properties.Strings.PlcCommExecuteCommandExceptionMessageBadData));
            }
            else
            {
                using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"download", [Session?.SessionId ?? 0, filename]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
                var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
                string Result = Chunk?.result?.result ?? "nothing";
                if (Result == "Success")
                {
                    // A Success reply without binary_0 is treated as bad data instead of decoding
                    // an empty value.
                    return await Task.FromResult(Convert.FromBase64String(Chunk?.result?.binary_0 ?? throw new Public.Exceptions.CommunicationException(Properties.Strings.PlcCommExecuteCommandExceptionMessageBadData)));
                }
                else if (Result == "File not exists")
                {
                    throw new Public.Exceptions.FileNotExistsException(filename);
                }
            }
            // Reached when the whole-file reply is neither Success nor File not exists.
            throw new Public.Exceptions.WrongSessionException();
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Uploads several named byte blocks, up to three at a time, each in chunks or as one call
    /// according to a single shared probe; progress is shared across all items.
    /// </summary>
    public async Task UploadFromData(IReadOnlyCollection<Public.UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null || Session?.SessionId == 0)
        {
            throw new Public.Exceptions.WrongSessionException();
        }
        ArgumentNullException.ThrowIfNull(uploadContent, nameof(uploadContent));
        var UseChunk = false;
        var AskedChunkSize = default(int);
        try
        {
            // The probe carries no file name or size, so one chunk size is asked for and used for
            // every item.
            using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"uploadchunk", [Session?.SessionId ?? 0, "no", "no", -1, 0]), cancellation) ?? throw new Public.Exceptions.WrongSessionException());
            var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
            AskedChunkSize = Chunk?.result?.chunk_size ?? -1;
            UseChunk = AskedChunkSize > 0;
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
        }

        // An empty collection is rejected only after the probe has been sent.
        if (uploadContent.Count == 0) { throw new IndexOutOfRangeException(nameof(uploadContent)); }
        // The summed length of all items is the divisor for chunked progress, so progress covers
        // every item together.
        int TotalFilesSize = uploadContent.Sum(x => x.Data.Length);
        int CurrentTotalUploadedSize = 0;
        int StepsOfProgress = 0;
        int CurrentStepOfProgress = 0;

        // Handles one item for Parallel.ForEachAsync, updating the progress counters declared
        // above that all items share.
        async ValueTask IterationUpload(Public.UploadData IterUploadData, CancellationToken cancelation)
        {
            if (UseChunk)
            {
                if (string.IsNullOrEmpty(IterUploadData.Filename))
                {
                    throw new Public.Exceptions.WrongInputDataException(Properties.Strings.PlcCommNullOrEmptyFilenameExceptionMessage);
                }

                // Chunks are at most the probed size, e.g. 5000 bytes with 2048 give 2048, 2048,
                // 904, after which CountToRead is 0 and the loop ends.
                int CountToRead = int.Min(IterUploadData.Data.Length, AskedChunkSize);
                int CountReaded = 0;
                var fileReadBuffer = new byte[CountToRead * 8];
                while (CountToRead > 0)
                {
                    // The range slice copies the current chunk out of the item's data before it is
                    // placed at the start of the encode buffer.
                    var DataChunk = IterUploadData.Data[CountReaded..(CountReaded + CountToRead)];
                    DataChunk.CopyTo(fileReadBuffer);
                    Base64.EncodeToUtf8InPlace(fileReadBuffer.AsSpan(), CountToRead, out int Base64Size);
                    // Each chunk goes to "uploadchunk" with its offset within the item and the
                    // item's total length.
                    using (var response = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray("uploadchunk", [Session?.SessionId ?? 0, System.Text.Encoding.UTF8.GetString(fileReadBuffer, 0, Base64Size), Path.GetFileName(IterUploadData.Filename), CountReaded, IterUploadData.Data.Length]), cancellation) ?? throw new Public.Exceptions.WrongSessionException(Properties.Strings.PlcCommWrongSessionExceptionMessage + ":PostAsync")))
                    {
                        var Chunk = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
                        string Result = Chunk?.result?.result ?? "nothing";
                        if (Result == "File access error")
                        {
                            throw new Public.Exceptions.FileLockedException(Path.GetFileName(IterUploadData.Filename));
                        }
                        else if (Result == "Too big file size")
                        {
                            throw new Public.Exceptions.TooBigSizeException();
                        }
                        else if (Result != "Success")
                        {
                            // Any unknown result is reported as a session error with the server's
                            // text appended.
                            throw new Public.Exceptions.WrongSessionException(Properties.Strings.PlcCommWrongSessionExceptionMessage + ":" + Result);
                        }
                        CountReaded += CountToRead;
                        int UploadedSoFar = Interlocked.Add(ref CurrentTotalUploadedSize, CountToRead);
                        progress.Report((int)((100L * UploadedSoFar) / TotalFilesSize));
                        CountToRead = int.Min((IterUploadData.Data.Length - CountReaded), AskedChunkSize);
                        // Cancellation is checked between chunks, so a chunk already sent is not
                        // interrupted here.
                        cancelation.ThrowIfCancellationRequested();
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(IterUploadData.Filename))
                {
                    throw new Public.Exceptions.WrongInputDataException(Properties.Strings.PlcCommNullOrEmptyFilenameExceptionMessage);
                }

                var fileReadBuffer = new byte[IterUploadData.Data.Length * 8];
                IterUploadData.Data.CopyTo(fileReadBuffer);
                Base64.EncodeToUtf8InPlace(fileReadBuffer.AsSpan(), IterUploadData.Data.Length, out int Base64Size);
                using var response0 = await (Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint, (Session as BasePLCCommunicationSession)?.MakeContentWithArray(@"upload", [Session?.SessionId ?? 0, System.Text.Encoding.UTF8.GetString(fileReadBuffer, 0, Base64Size), Path.GetFileName(IterUploadData.Filename)]), cancellation) ?? throw new Public.Exceptions.WrongSessionException(Properties.Strings.PlcCommWrongSessionExceptionMessage + ":PostAsync"));
                var Chunk = await response0.Content.ReadFromJsonAsync<CallResult>(cancellation);
                string Result = Chunk?.result?.result ?? "nothing";
                if (Result == "File access error")
                {
                    throw new Public.Exceptions.FileLockedException(Path.GetFileName(IterUploadData.Filename));
                }
                else if (Result == "Too big file size")
                {
                    throw new Public.Exceptions.TooBigSizeException();
                }
                else if (Result != "Success")
                {
                    throw new Public.Exceptions.WrongSessionException(Properties.Strings.PlcCommWrongSessionExceptionMessage + ":" + Result);
                }
                // In whole-item mode each finished item adds a fixed share, e.g. 3 items add 33
                // each.
                int StepNow = Interlocked.Add(ref CurrentStepOfProgress, StepsOfProgress);
                progress.Report(StepNow);
            }
        }

        try
        {
            // The per-item step uses integer division, so 3 items reach only 99 before the final
            // report.
            StepsOfProgress = 100 / uploadContent.Count;
            CurrentStepOfProgress = 0;
            progress.Report(0);
            // At most three items are uploaded at the same time; the shared cancellation token
            // stops the remaining ones.
            var parrOpt = new ParallelOptions() { MaxDegreeOfParallelism = 3};
            await Parallel.ForEachAsync(uploadContent, parrOpt, IterationUpload);
            // A final 100 is reported after all items finish, covering the rounding left by the
            // per-item steps.
            progress.Report(100);
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                // Cancellation raised inside any item is reported as a communication timeout, like
                // in the other methods.
                throw new Public.Exceptions.CommunicationTimeoutException();
            }
            throw;
        }
    }
}
