/*
 * Updates products through two unbounded channels, with downloads staged under an update-cache
 * folder in the application directory. A producer queues one item per manifest file entry, plus a
 * final manifest item for each product. A few reader tasks skip files whose copy in the
 * application directory already has the expected hash, and download the rest. A single writer task
 * writes each download to a .tmp file, checks its SHA-256 and moves it into place, or cancels the
 * shared token source on a mismatch. All stages share that CancellationTokenSource, and once it is
 * cancelled the updater self-copy is skipped.
 */
using FunctionalProgramming;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Channels;
using static FunctionalProgramming.EnumerableExtensions;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.ResultExtensions;
using static FunctionalProgramming.TaskEx;
using static FunctionalProgramming.UsingExtensions;

namespace Updates;
public class UpdateService
{
    private readonly IHttpClientProvider _httpClientProvider;
    private readonly IFileManager _fileManager;
    private readonly IComputeSha256Service _computeSha256Service;
    private const int MaxParallelDownloads = 5;
    private readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
    };

    internal UpdateService(IHttpClientProvider httpClientProvider, IFileManager fileManager, IComputeSha256Service computeSha256Service)
    {
        _httpClientProvider = httpClientProvider;
        _fileManager = fileManager;
        _computeSha256Service = computeSha256Service;
    }
    /// <summary>
    /// Returns Ok once products are processed and the staged updater is copied, or a failure
    /// holding OperationCanceledException when a hash mismatch cancelled the source. Any earlier
    /// update-cache folder is deleted first, so old downloads never count.
    /// </summary>
    public Task<Result<Unit>> Update(IEnumerable<OutdatedProduct> outdatedProducts, Option<Func<string, Task>> log = default)
    {
        return Using(new CancellationTokenSource(), source =>
        {
            // Example: with base /app, the cache root is /app/update-cache, and a file bin/a.dll
            // of product ProdA stages to /app/update-cache/ProdA/bin/a.dll.
            return Some(GetBasePath(AppContext.BaseDirectory)("update-cache"))
                .If(Directory.Exists, updateCacheDir => Directory.Delete(updateCacheDir, recursive: true))
                .Map(updateCacheDir => (GetUpdateCashePath(updateCacheDir), GetBasePath(AppContext.BaseDirectory)))
                .Tap(tuple => UpdateOutdatedProducts(outdatedProducts, tuple.Item1, source, log))
                .Where(_ => !source.IsCancellationRequested)
                .Tap(tuple => SelfUpdateAsNeeded(tuple.Item2, log)).Match(
                    _ => Ok(),
                    () => Failure<Unit>(new OperationCanceledException()));
        });
    }

    private Task UpdateOutdatedProducts(
        IEnumerable<OutdatedProduct> outdatedProducts,
        Func<string, string> getInstallPath,
        CancellationTokenSource tokenSource,
        Option<Func<string, Task>> log)
    {
        // Readers and the writer start before anything is queued. For each item the directory is
        // created, then the item is queued. After the last item the server channel is completed,
        // which ends the readers' loops. Once all readers finish, even with an exception, the file
        // channel is completed so the writer's loop can end.
        return (from serverChannel in Some(Channel.CreateUnbounded<ServerData>())
                from fileChannel in Some(Channel.CreateUnbounded<FileData>())
                let readTasks = Enumerable.Range(0, Math.Min(MaxParallelDownloads, Environment.ProcessorCount))
                    .Select(_ => Task.Run(() => ReadFromServer(serverChannel.Reader, fileChannel.Writer, getInstallPath, GetBasePath(AppContext.BaseDirectory), log, tokenSource.Token)))
                let writeTask = Task.Run(() => WriteFiles(fileChannel.Reader, log, tokenSource))
                let datas = from product in outdatedProducts
                            from entry in product.RemoteManifest.Files.Append(FileEntry.AsEmpty())
                            let installPath = entry.IsEmpty ? string.Empty : getInstallPath(NormalizePath(product.LocalPath, entry.Path))
                            where entry.IsEmpty || IsWithinDirectory(getInstallPath(string.Empty), installPath)
                            let entryData = entry.IsEmpty
                                ? new ServerData(product, getInstallPath(NormalizePath(product.LocalPath, "manifest.json")), null, isManifest: true)
                                : new ServerData(product, installPath, entry, false)
                            select entryData
                select (serverChannel, fileChannel, datas, readTasks, writeTask))
            .Tap(tuple => tuple.datas.ForEach(item => Task.CompletedTask.Then(() => _fileManager.CreateDirectory(Path.GetDirectoryName(item.InstallPath)!)).Then(async () =>
            {
                // WriteAsync on an unbounded channel only waits if the token is cancelled.
                await tuple.serverChannel.Writer.WriteAsync(item, tokenSource.Token);
            })).Then(() => tuple.serverChannel.Writer.Complete()))
            .Tap(tuple => TryCatch(() => Task.WhenAll(tuple.readTasks))
                .Finally(() => tuple.fileChannel.Writer.Complete()))
            .Tap(tuple => tuple.writeTask)
            .Ignore();
    }

    private async Task ReadFromServer(ChannelReader<ServerData> reader, ChannelWriter<FileData> writer, Func<string, string> getInstallPath, Func<string, string> getAppPath, Option<Func<string, Task>> log, CancellationToken token)
    {
        await foreach (var serverData in reader.ReadAllAsync(token))
        {
            // Stops taking work once a hash mismatch has cancelled the source.
            if(token.IsCancellationRequested)
                break;
            if (!serverData.IsManifest)
            {
                await Some(getInstallPath(NormalizePath(serverData.Product.LocalPath, serverData.Entry.Path)))
                    .Where(_ =>
                    {
                        var x = getAppPath(NormalizePath(serverData.Product.LocalPath, serverData.Entry.Path));
                        // The hash is checked against the file in the application directory, not
                        // the cache; a file that exists there with a matching hash is not
                        // downloaded.
                        return !_fileManager.ExistsFile(x) || _computeSha256Service.Compute(x) != serverData.Entry.Hash;
                    })
                    .Tap(async installPath =>
                    {
                        // A client is created per download and always disposed in the finally
                        // block.
                        var http = _httpClientProvider.CreateClient();
                        try
                        {
                            // Exactly one slash joins the parts: base/ and /f/a.dll give
                            // base/f/a.dll.
                            var url = serverData.Product.RemoteManifest.ServerBase.TrimEnd('/') + "/" + serverData.Entry.Url.TrimStart('/');

                            var data = await http.GetByteArrayAsync(url);

                            await writer.WriteAsync(new FileData(
                                installPath: installPath,
                                data: data,
                                entry: serverData.Entry,
                                isManifest: false), token);
                        }
                        catch(Exception e)
                        {
                            // A failed download is logged and the file skipped; it doesn't cancel
                            // the run.
                            await log.Tap(func => func(e.ToString()));
                        }
                        finally
                        {
                            http.Dispose();
                        }
                        
                    });
            }
            else
            {
                 // Manifest items carry the serialized remote manifest and are never hash-checked.
                 await Some(getInstallPath(NormalizePath(serverData.Product.LocalPath, "manifest.json"))).Tap(async installPath => await writer.WriteAsync(new FileData(
                    installPath: installPath,
                    data: JsonSerializer.SerializeToUtf8Bytes(serverData.Product.RemoteManifest, _options),
                    isManifest: serverData.IsManifest,
                    productName: serverData.Product.ProductName), token));
            }
        }
    }

    /// <summary>
    /// Single consumer, so writes, hash checks and moves happen one at a time. The loop drains
    /// until the file channel is completed, unless cancellation breaks it.
    /// </summary>
    private async Task WriteFiles(ChannelReader<FileData> reader, Option<Func<string, Task>> logOpt, CancellationTokenSource tokenSource)
    {
        await foreach (var fileData in reader.ReadAllAsync())
        {
            if(tokenSource.IsCancellationRequested)
                break;
            await Some()
             .Where(_ => fileData.IsManifest)
             .Match(_ => _fileManager.WriteAllBytes(fileData.InstallPath, fileData.Data).Then(() =>
            {
                return logOpt.Tap(func => func($"💾 Manifest {fileData.ProductName} updated.")).Ignore();
            }), () =>
             {
                 // Writing to a .tmp file first means the target path only changes after the hash
                 // check passes.
                 return Some(fileData.InstallPath + ".tmp")
                    .Tap(async tmpPath =>
                    {
                        await _fileManager.WriteAllBytes(tmpPath, fileData.Data);
                    })
                    .IfElse(tmpPath => _computeSha256Service.Compute(tmpPath) == fileData.Entry.Hash, tmpPath =>
                    {
                        return Some()
                        .Tap(_ => _fileManager.MoveFile(tmpPath, fileData.InstallPath))
                        .Bind(_ =>  logOpt)
                        .Tap(log => log($"📥 {fileData.Entry.Path} downloaded"));
                    }, tmpPath =>
                    {
                        // Cancelling the shared source stops the readers, this loop and the
                        // self-update, and makes Update return a failure.
                        return Some()
                        .Tap(_ => tokenSource.Cancel())
                        .Bind(_ => logOpt)
                        .Tap(log => log($"❌ Hash mismatch for {tmpPath}."));
                    });
             });
        }
    }

    /// <summary>
    /// Runs only when update-cache/updater exists and has entries. Files are copied with paths
    /// taken relative to update-cache, so update-cache/updater/x.dll goes to
    /// &lt;app&gt;/updater/x.dll, overwriting. The updater staging folder is then deleted.
    /// </summary>
    private static Task SelfUpdateAsNeeded(Func<string, string> getFromAppPath, Option<Func<string, Task>> log = default)
    {
        return Some(getFromAppPath(Path.Combine("update-cache", "updater")))
            .Where(updaterDir => Directory.Exists(updaterDir) && Directory.EnumerateFileSystemEntries(updaterDir).Any())
            .Tap(_ => log.Tap(func => func("🔄 Updater update started...")))
            .Tap(updaterDir => Some(getFromAppPath("update-cache"))
                .Tap(updateCacheDir => Directory.GetFiles(updaterDir, "*", SearchOption.AllDirectories)
                    .ForEach(async file =>
                    {
                        // The relative path keeps the updater prefix, which places the copy under
                        // the application's updater folder.
                        var rel = Path.GetRelativePath(updateCacheDir, file);
                        var to = getFromAppPath(rel);
                        Directory.CreateDirectory(Path.GetDirectoryName(to)!);
                        File.Copy(file, to, overwrite: true);
                        await log.Tap(func => func($"✅ {rel}"));
                    })))
            .Tap(updaterCacheCatalog => Directory.Delete(updaterCacheCatalog, recursive: true))
            .Tap(_ => log.Tap(func => func("✅ Updater update completed.")))
            .Ignore();
    }

    /// <summary>
    /// Curried combiner: GetBasePath("/app")("x") gives /app/x.
    /// </summary>
    private static Func<string, string> GetBasePath(string baseDirectory) => path => Path.Combine(baseDirectory, path);

    private static Func<string, string> GetUpdateCashePath(string updateCacheDir) => GetBasePath(updateCacheDir);

    private static bool IsWithinDirectory(string baseDirectory, string path)
    {
        // The trailing separator stops a sibling such as /app/cache2 from counting as inside
        // /app/cache; the ordinal comparison is case-sensitive.
        var fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory)) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.Ordinal);
    }

    private static string NormalizePath(params string[] pathParts)
    {
        // Backslashes become slashes and empty segments are dropped, so a\b//c and /a/b/c both
        // give a, b, c joined with the platform separator. Dropping the leading slash keeps
        // Path.Combine from treating a part as rooted.
        return Path.Combine([.. pathParts.SelectMany(p => p.Replace("\\", "/").Split('/', StringSplitOptions.RemoveEmptyEntries))]);
    }

    /// <summary>
    /// Work item for readers. When IsManifest is true, Entry is null, and InstallPath is the
    /// product's manifest.json in the cache.
    /// </summary>
    private readonly struct ServerData
    {
        public ServerData(OutdatedProduct product, string installPath, FileEntry entry = null, bool isManifest = false)
        {
            Product = product;
            InstallPath = installPath;
            Entry = entry;
            IsManifest = isManifest;
        }

        public OutdatedProduct Product { get; }
        public string InstallPath { get; }
        public FileEntry Entry { get; }
        public bool IsManifest { get; }
    }

    /// <summary>
    /// Work item for the writer. Entry is set only for files and ProductName only for manifests.
    /// </summary>
    private readonly struct FileData
    {
        public FileData(string installPath, byte[] data, FileEntry entry = null, bool isManifest = false, string productName = null)
        {
            InstallPath = installPath;
            Data = data;
            Entry = entry;
            IsManifest = isManifest;
            ProductName = productName;
        }

        public string InstallPath { get; }
        public byte[] Data { get; }
        public FileEntry Entry { get; }
        public bool IsManifest { get; }
        public string ProductName { get; }
    }
}
