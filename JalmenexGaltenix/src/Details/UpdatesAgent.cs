/*
 * The updates agent (Help > Check for updates). CheckForUpdates scans the program folder's
 * manifest.json files against the signed manifests of their update servers, with the public key
 * update-public-key.pem beside the program, and hands the outdated products to OnChecked, or runs
 * OnFailed when the check cannot be made (e.g. no key). InstallUpdates downloads those products' files into place and tells
 * OnInstalled whether that succeeded. Every step is written to the log.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using Updates;

namespace JalmenexGaltenix.Infrastructure.Details;

public interface IUpdatesAgentMessages;

public sealed record CheckForUpdates(Func<ImmutableArray<OutdatedProduct>, Task> OnChecked, Func<Task> OnFailed) : IUpdatesAgentMessages;

public sealed record InstallUpdates(ImmutableArray<OutdatedProduct> Products, Func<bool, Task> OnInstalled) : IUpdatesAgentMessages;

public sealed class UpdatesAgent : BaseAgent<IUpdatesAgentMessages>, ISyncAgent<IUpdatesAgentMessages>
{
    public const string PublicKeyFileName = "update-public-key.pem";

    private readonly IUpdates _updates;
    private readonly IAgent<LogMessage> _logger;

    public UpdatesAgent(IAgent<Exception> errorHandler, IAgent<LogMessage> logger, IUpdates updates) : base(errorHandler, logger)
    {
        _updates = updates;
        _logger = logger;

        RegisterHandler<CheckForUpdates>(Handle);
        RegisterHandler<InstallUpdates>(Handle);
    }

    public void Post(IUpdatesAgentMessages message) => _ = Send(message);

    private async Task Handle(CheckForUpdates c)
    {
        var products = ImmutableArray.CreateBuilder<OutdatedProduct>();
        try
        {
            await foreach (var product in _updates.Check(AppContext.BaseDirectory, Path.Combine(AppContext.BaseDirectory, PublicKeyFileName), Log))
                products.Add(product);
        }
        catch (Exception exception)
        {
            await _logger.Send(new LogMessage("The update check failed: {0}", exception.Message));
            await c.OnFailed();
            return;
        }

        await c.OnChecked(products.ToImmutable());
    }

    private async Task Handle(InstallUpdates c)
    {
        var result = await _updates.Update(c.Products, Log);
        if (result.IsFailed)
            await _logger.Send(new LogMessage("The update failed."));

        await c.OnInstalled(result.IsOk);
    }

    private Task Log(string line) => _logger.Send(new LogMessage("{0}", line));
}
