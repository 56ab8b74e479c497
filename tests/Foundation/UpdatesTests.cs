/*
 * A17 (library half) Updates, the rules the job rests on (the job itself runs through UpdatesAgent:
 * UpdatesAgentTests), against update servers of an HttpListener on 127.0.0.1: a bad signature is
 * refused, an up-to-date product and a backup folder are skipped, a download whose hash does not
 * match fails the update and is not put in place. The key pair is made at run time.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Updates;

namespace Galtenix.Tests.Foundation;

/// <summary>Update stages into the one update-cache folder of the test's base directory, so tests
/// that run Update share this collection and never run at the same time.</summary>
[Collection("update-cache")]
public sealed class UpdatesTests : IDisposable
{
    private readonly string _scan = Directory.CreateTempSubdirectory("galtenix-updates-").FullName;
    private readonly string _product = "probe-" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _cache = Path.Combine(AppContext.BaseDirectory, UpdatesPath.UpdateCacheCatalog);
    private readonly RSA _key = RSA.Create(2048);
    private readonly Dictionary<string, byte[]> _served = [];
    private readonly HttpListener _server = new();
    private readonly string _base;
    private readonly List<string> _log = [];

    public UpdatesTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _base = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _server.Prefixes.Add(_base);
        _server.Start();
        _ = Task.Run(async () =>
        {
            while (_server.IsListening)
            {
                var context = await _server.GetContextAsync();
                var found = _served.TryGetValue(context.Request.Url!.AbsolutePath, out var body);
                context.Response.StatusCode = found ? 200 : 404;
                await context.Response.OutputStream.WriteAsync(body ?? []);
                context.Response.Close();
            }
        });
        File.WriteAllText(Path.Combine(_scan, "key.pem"), _key.ExportSubjectPublicKeyInfoPem());
    }

    [Fact]
    public async Task Check_RefusesABadSignature_AndSkipsUpToDateProductsAndBackups()
    {
        Offer("forged", "2.0", "forged", RSA.Create(2048));
        Offer("same", "1.0", "same", _key);
        Install(_product, "forged", "1.0");
        Install("installed", "same", "1.0");
        Install(Path.Combine(UpdatesPath.BackupCatalog, "old"), "same", "0.9");

        Assert.Empty(await Check());
        Assert.Contains(_log, line => line.Contains("Signature error"));
        Assert.Contains(_log, line => line.Contains("up-to-date"));
    }

    [Fact]
    public async Task DownloadWithAnotherHash_FailsTheUpdate_AndIsNotPutInPlace()
    {
        Offer("tampered", "1.1", "tool v1.1", _key);
        _served["/tampered/files/tool.txt"] = Encoding.UTF8.GetBytes("tampered");
        Install(_product, "tampered", "1.0");

        var result = await new Updates.Updates().Update(await Check());

        Assert.IsType<OperationCanceledException>(result.Error);
        Assert.False(File.Exists(Path.Combine(_cache, _product, "bin", "tool.txt")));
    }

    private async Task<List<OutdatedProduct>> Check()
    {
        var found = new List<OutdatedProduct>();
        await foreach (var product in new Updates.Updates().Check(_scan, Path.Combine(_scan, "key.pem"), line => { _log.Add(line); return Task.CompletedTask; }))
            found.Add(product);
        return found;
    }

    /// <summary>Serves a signed manifest of version <paramref name="version"/> with one file.</summary>
    private void Offer(string server, string version, string content, RSA signer)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        var hash = Convert.ToHexStringLower(SHA256.HashData(bytes));
        var manifest = $$"""{"productName":"Probe","productVersion":"{{version}}","serverBase":"{{_base}}{{server}}","files":[{"path":"bin/tool.txt","hash":"{{hash}}","url":"files/tool.txt"}]}""";
        var manifestBytes = Encoding.UTF8.GetBytes(manifest);
        _served[$"/{server}/manifest.json"] = manifestBytes;
        _served[$"/{server}/manifest.sig"] = signer.SignData(manifestBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _served[$"/{server}/files/tool.txt"] = bytes;
    }

    private void Install(string folder, string server, string version)
    {
        Directory.CreateDirectory(Path.Combine(_scan, folder));
        File.WriteAllText(Path.Combine(_scan, folder, "manifest.json"),
            $$"""{"productName":"Probe","productVersion":"{{version}}","serverBase":"{{_base}}{{server}}/","files":[]}""");
    }

    public void Dispose()
    {
        _server.Close();
        _key.Dispose();
        Directory.Delete(_scan, true);
        if (Directory.Exists(_cache)) Directory.Delete(_cache, true);
    }
}
