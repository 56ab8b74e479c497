/*
 * A plug-in root (deriving directly from a contract class, as the program's plug-ins do) and a core
 * service, for the MicroKernel tests to load from a folder.
 */
using MessageBus;
using MicroKernel;

namespace PluginProbe;

public sealed class ProbePlugin : MessageEndPoint
{
    public override Task UnhandledError(Exception exception) => Task.CompletedTask;
}

[CoreService]
public sealed class ProbeService : IProgress<string>
{
    public void Report(string value)
    {
    }
}
