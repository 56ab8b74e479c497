/*
 * Public entry point that builds the concrete services itself. Check streams outdated products,
 * and Update takes a sequence of those OutdatedProduct values.
 */
using FunctionalProgramming;

namespace Updates;

public class Updates : IUpdates
{
    private readonly CheckService _checkService;
    private readonly UpdateService _updateService;

    /// <summary>
    /// Both services share one HttpClientProvider, and therefore one connection handler, as well as
    /// one FileManager.
    /// </summary>
    public Updates()
    {
        var httpClientProvider = new HttpClientProvider();
        var fileManager = new FileManager();
        var verifySignature = new VerifySignatureService();

        _checkService = new CheckService(httpClientProvider, fileManager, verifySignature);
        _updateService = new UpdateService(httpClientProvider, fileManager, new ComputeSha256Service());
    }

    public IAsyncEnumerable<OutdatedProduct> Check(string scanningDirectory, string publicKeyFileName, Func<string, Task>? log = null) =>
        _checkService.GetOutdatedProducts(scanningDirectory, publicKeyFileName, log);

    public Task<Result<Unit>> Update(IEnumerable<OutdatedProduct> outdatedProducts, Func<string, Task>? log = null) =>
        _updateService.Update(outdatedProducts, log);
}
