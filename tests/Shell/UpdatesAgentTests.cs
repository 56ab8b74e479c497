/*
 * A17 Help > Check for updates through the program's updates agent (UpdatesAgent as MainInjectModule
 * composes it, with Updates): it compares the manifest.json files beside the program (here beside
 * the tests) with the signed manifests of their update server, an HttpListener on 127.0.0.1, using
 * the public key update-public-key.pem beside the program (the key pair is made at run time). The
 * job: a product with a newer signed manifest is found and installing stages its files under
 * update-cache. The agent's own rule: without the key the check cannot be made and says so.
 */
using System.Collections.Immutable;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using AgentModel.Contract;
using CompositionRoot;
using Galtenix.Tests.Plugins;
using JalmenexGaltenix.Infrastructure.Details;
using Ninject;
using Updates;

namespace Galtenix.Tests.Shell;

/// <summary>Installing stages into the update-cache folder beside the tests, as UpdatesTests does.</summary>
[Collection("update-cache")]
public sealed class UpdatesAgentTests : IDisposable
{
    private readonly string _product = "probe-" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _keyFile = Path.Combine(AppContext.BaseDirectory, UpdatesAgent.PublicKeyFileName);
    private readonly RSA _key = RSA.Create(2048);
    private readonly HttpListener _server = new();
    private readonly Dictionary<string, byte[]> _served = [];

    public UpdatesAgentTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var serverBase = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _server.Prefixes.Add(serverBase);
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

        var tool = Encoding.UTF8.GetBytes("tool v1.1");
        var manifest = Encoding.UTF8.GetBytes($$"""
            {"productName":"Probe","productVersion":"1.1","serverBase":"{{serverBase}}","files":[{"path":"bin/tool.txt","hash":"{{Convert.ToHexStringLower(SHA256.HashData(tool))}}","url":"files/tool.txt"}]}
            """);
        _served["/manifest.json"] = manifest;
        _served["/manifest.sig"] = _key.SignData(manifest, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _served["/files/tool.txt"] = tool;
        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, _product));
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, _product, "manifest.json"),
            $$"""{"productName":"Probe","productVersion":"1.0","serverBase":"{{serverBase}}","files":[]}""");
    }

    [Fact]
    public Task Check_FindsTheNewerSignedManifest_AndInstallingStagesItsFiles() => Headless.Run(async () =>
    {
        File.WriteAllText(_keyFile, _key.ExportSubjectPublicKeyInfoPem());
        var agent = Agent();

        var product = Assert.Single(Assert.NotNull(await Check(agent)));
        Assert.Equal(("Probe", "1.0", "1.1"), (product.ProductName, product.LocalManifest.ProductVersion, product.RemoteManifest.ProductVersion));
        var installed = new TaskCompletionSource<bool>();
        await agent.Send(new InstallUpdates([product], succeeded => { installed.SetResult(succeeded); return Task.CompletedTask; }));

        Assert.True(await installed.Task.WaitAsync(Headless.Timeout));
        Assert.Equal("tool v1.1", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, UpdatesPath.UpdateCacheCatalog, _product, "bin", "tool.txt")));
    });

    [Fact]
    public Task Check_WithoutThePublicKey_Fails() => Headless.Run(async () =>
        Assert.Null(await Check(Agent())));

    private static IAgent<IUpdatesAgentMessages> Agent() => new StandardKernel(new MainInjectModule()).Get<IAgent<IUpdatesAgentMessages>>();

    /// <summary>The outdated products the check hands over; null when it reports that it failed.</summary>
    private static async Task<ImmutableArray<OutdatedProduct>?> Check(IAgent<IUpdatesAgentMessages> agent)
    {
        var checkedProducts = new TaskCompletionSource<ImmutableArray<OutdatedProduct>?>();
        await agent.Send(new CheckForUpdates(
            products => { checkedProducts.SetResult(products); return Task.CompletedTask; },
            () => { checkedProducts.SetResult(null); return Task.CompletedTask; }));
        return await checkedProducts.Task.WaitAsync(Headless.Timeout);
    }

    public void Dispose()
    {
        _server.Close();
        _key.Dispose();
        File.Delete(_keyFile);
        Directory.Delete(Path.Combine(AppContext.BaseDirectory, _product), true);
        if (Directory.Exists(Path.Combine(AppContext.BaseDirectory, UpdatesPath.UpdateCacheCatalog)))
            Directory.Delete(Path.Combine(AppContext.BaseDirectory, UpdatesPath.UpdateCacheCatalog), true);
    }
}
