/*
 * F6 MicroKernel: AssemblyLoader finds a plug-in and a core service in a folder (the built
 * PluginProbe assembly copied there), loads it and binds them in the kernel; then the error path of
 * a file that is no assembly.
 */
using AgentModel.Contract;
using MessageBus;
using MicroKernel;
using Ninject;

namespace Galtenix.Tests.Foundation;

public class MicroKernelTests
{
    [Fact]
    public void PluginAndCoreService_AreLoadedFromTheirFolder_AndBoundAsSingletons()
    {
        var folder = Directory.CreateTempSubdirectory("galtenix-plugins-").FullName;
        try
        {
            // The built PluginProbe assembly is located relative to the test's output folder.
            var probe = Path.Combine(AppContext.BaseDirectory, "..", "PluginProbe", "bin", "PluginProbe.dll");
            // The copy is placed in a subfolder, so the loader is expected to search below the
            // folder it is given.
            Directory.CreateDirectory(Path.Combine(folder, "Probe"));
            File.Copy(probe, Path.Combine(folder, "Probe", "PluginProbe.dll"));
            var kernel = new StandardKernel();
            var log = new Log();
            var loader = new AssemblyLoader();

            // Core services and plug-ins are bound from the same folder.
            loader.BindCoreServices(kernel, folder, log);
            loader.BindPlugins<MessageEndPoint>(kernel, folder, log);

            var plugin = Assert.Single(kernel.GetAll<MessageEndPoint>());
            Assert.Equal("PluginProbe.ProbePlugin", plugin.GetType().FullName);
            // The type came from the copy in the temporary folder, not from the build output.
            Assert.StartsWith(folder, plugin.GetType().Assembly.Location);
            // Resolving again gives the same instance, so the plug-in is bound as a singleton.
            Assert.Same(plugin, kernel.Get<MessageEndPoint>());
            var service = kernel.Get<IProgress<string>>();
            Assert.Equal("PluginProbe.ProbeService", service.GetType().FullName);
            // The service is bound under IProgress<string> and under its own type, both resolving
            // to one instance.
            Assert.Same(service, kernel.Get(service.GetType()));
            Assert.Empty(log.Entries);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void FileThatIsNoAssembly_IsLogged_AndNothingIsBound()
    {
        var folder = Directory.CreateTempSubdirectory("galtenix-plugins-").FullName;
        try
        {
            // A text file with a .dll extension, so loading it as an assembly fails.
            File.WriteAllText(Path.Combine(folder, "broken.dll"), "not a PE file");
            var kernel = new StandardKernel();
            var log = new Log();

            new AssemblyLoader().BindPlugins<MessageEndPoint>(kernel, folder, log);

            // The failure is logged as exactly one LogError, and the loader goes on without
            // throwing.
            Assert.IsType<LogError>(Assert.Single(log.Entries));
            Assert.Empty(kernel.GetAll<MessageEndPoint>());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// Collects log messages posted synchronously; the lock guards the list in case messages are
    /// posted from more than one thread.
    /// </summary>
    private sealed class Log : ISyncAgent<LogMessage>
    {
        public List<LogMessage> Entries { get; } = [];
        public string Name => "log";
        public void Post(LogMessage message) { lock (Entries) Entries.Add(message); }
        public StopWaiting Stop() => new(Task.CompletedTask);
    }
}
