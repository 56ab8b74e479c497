/*
 * The load context of isolated plug-ins that share one isolation name. Shared contract assemblies
 * (AssemblyLoader.IsContractAssembly) and UI libraries come from the default context, so plug-in
 * and host see the same types; the UI resolver tells which names are UI libraries (the default
 * context falls back to the kept UI file through AssemblyLoader's AssemblyResolve handler). Any
 * other dependency is loaded into this context from beside the plug-in assemblies added to it.
 */
using System.Reflection;
using System.Runtime.Loader;
using AgentModel.Contract;
using FunctionalProgramming;
using MicroKernel.Properties;

namespace MicroKernel;

public sealed class PluginLoadContext(string name, Func<string, string?> uiAssemblyPath, ISyncAgent<LogMessage> log)
    : AssemblyLoadContext(name)
{
    private FList<AssemblyDependencyResolver> _resolvers = FList.Empty;

    /// <summary>
    /// Makes the dependencies of the plug-in at this path loadable in this context.
    /// </summary>
    public void AddAssembly(string fullPath) =>
        FListInterlocked.Update(ref _resolvers, (list, resolver) => list.AddFirst(resolver), new AssemblyDependencyResolver(fullPath));

    protected override Assembly? Load(AssemblyName assemblyName)
    {
        if (assemblyName.Name is null
            || AssemblyLoader.IsContractAssembly(assemblyName.Name)
            || uiAssemblyPath(assemblyName.Name) is not null)
            return null;

        return _resolvers
            .Select(resolver => resolver.ResolveAssemblyToPath(assemblyName))
            .FirstOrDefault(path => path is not null) is { } assemblyPath
            ? LoadAndLog(assemblyPath)
            : null;
    }

    private Assembly LoadAndLog(string assemblyPath)
    {
        var assembly = LoadFromAssemblyPath(assemblyPath);
        log.Post(new LogMessage(Resources.Log_LoadAssemblyToPluginContext, assembly.GetName(), Name ?? string.Empty));
        return assembly;
    }
}
