/*
 * Finds installed products whose version differs from the one in their server's signed manifest,
 * and streams them as they are found. Every manifest.json under the scan root is read unless its
 * folder path mentions update-cache or backup, and its serverBase gives the URLs of the remote
 * manifest and manifest.sig. VerifySignature downloads both and checks the signature over the raw
 * JSON text with a public key read once per scan. Only after that check does it deserialize the
 * remote manifest. Failed checks and up-to-date products only write a log line and are skipped.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.ResultExtensions;
using static FunctionalProgramming.UsingExtensions;
using static FunctionalProgramming.TupleExtensions;

namespace Updates;

internal class CheckService(IHttpClientProvider httpClientProvider, IFileManager fileManager, IVerifySignatureService verifySignature)
{
    internal const string ManifestFileName = "manifest.json";

    /// <summary>
    /// Both downloads arrive as Results from TryCatch and are paired, and any failure ends in None,
    /// so one bad server skips only its own product. The first log covers a failed download; the
    /// second covers failures from verification or parsing onward.
    /// </summary>
    private Task<Option<(Manifest local, Manifest remote)>> VerifySignature(IHttpClient http, Uri baseUri,
        string publicKey, Manifest localManifest, Option<Func<string, Task>> logOpt) =>
            Lift((Result<string> remoteJson, Result<byte[]> remoteSig) =>
                    remoteJson
                        .SelectMany(_ => remoteSig, (json, sig) => (json, sig))
                        .OnFailure(_ => logOpt.Tap(func => func($"❌ Manifest {baseUri}{ManifestFileName} or signature not found")))
                        .Ensure(tpl => verifySignature.Verify(tpl.json, tpl.sig, publicKey), () => new InvalidOperationException())
                        .Bind(tpl => JsonSerializer.Deserialize<Manifest>(tpl.json).AsOption()
                            .ToResult(() => new InvalidOperationException()))
                        .Map(remoteManifest => (localManifest, remoteManifest) )
                        .OnFailure(_ => logOpt.Tap(func => func($"❌ Signature error {baseUri}{ManifestFileName}")))
                        .Match(
                            tuple => Some(tuple).AsTask(),
                            _ => Task.FromResult<Option<(Manifest, Manifest)>>(None))
                , TryCatch(() => http.GetStringAsync($"{baseUri}{ManifestFileName}"))
                , TryCatch(() => http.GetByteArrayAsync($"{baseUri}manifest.sig")));

    public IAsyncEnumerable<OutdatedProduct> GetOutdatedProducts(string directory, string publicKeyFileName, Option<Func<string, Task>> logOpt = default)
    {
        // This is a local iterator, so nothing runs until the caller starts enumerating, not even
        // reading the key file.
        async IAsyncEnumerable<OutdatedProduct> ScanFiles()
        {
            var publicKey = await fileManager.ReadAllText(publicKeyFileName);

            foreach (var fileName in fileManager
                         .ScanDirectory(directory, ManifestFileName, SearchOption.AllDirectories)
                         .Where(s => Path.GetDirectoryName(s).AsOption()
                                         .Match(subPath
                                                 => !subPath.Contains("update-cache", StringComparison.OrdinalIgnoreCase)
                                                    && !subPath.Contains("backup", StringComparison.OrdinalIgnoreCase),
                                             () => false)))
            {
                var localJson = await fileManager.ReadAllText(fileName);

                var optProduct = await ParseManifest(localJson)
                    .Bind(tuple => httpClientProvider.CreateClient()
                        .Using(http => VerifySignature(http, tuple.Item2, publicKey, tuple.Item1, logOpt)))
                    .Bind(tuple => tuple.Apply(async (local, remote) => {
                        var relativeFileName = Path.GetRelativePath(directory, fileName);

                        // This is a plain string comparison, so any difference, including a lower
                        // remote version, counts as outdated.
                        if (local.ProductVersion != remote.ProductVersion)
                        {
                            await logOpt.Tap(func => func(
                                $"🔄 Product {local.ProductName} is outdated: {local.ProductVersion} → {remote.ProductVersion}"));
                            // LocalPath is the manifest's folder relative to the scan root, e.g.
                            // apps/tool/manifest.json gives apps/tool.
                            return Some(
                                new OutdatedProduct(local.ProductName, local, remote, GetDirectoryName(relativeFileName)));
                        }

                        await logOpt.Tap(func => func($"✅ {relativeFileName} is up-to-date ({remote.ProductVersion})"));
                        return None;
                    }));

                if (optProduct != None)
                    yield return optProduct.Unwrap();
            }
        }

        return ScanFiles();
    }

    private static string GetDirectoryName(string directory) =>
        Path.GetDirectoryName(directory) is { Length: > 0 } name ? name : ".";

    /// <summary>
    /// The manifest with its server base as a folder URI, or None for text that is not a manifest
    /// or has no absolute server base.
    /// </summary>
    private static Option<(Manifest, Uri)> ParseManifest(string json)
    {
        Manifest? manifest;
        try
        {
            manifest = JsonSerializer.Deserialize<Manifest>(json);
        }
        catch (JsonException)
        {
            return None;
        }

        if (manifest == null || manifest.ServerBase == null
            || !Uri.TryCreate(manifest.ServerBase.TrimEnd('/') + "/", UriKind.Absolute, out var baseUri))
            return None;

        return Some((manifest, baseUri));
    }
}
