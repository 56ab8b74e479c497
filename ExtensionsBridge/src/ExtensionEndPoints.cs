/*
 * Puts the loaded extension plug-ins that are bus endpoints on the bus: each is bound in the main
 * kernel as an IMessageEndPoint named after the first segment of its namespace (LibraryManager's
 * root becomes "LibraryManager"), which is where the broker sends the commands of that namespace
 * (LibraryManager.Messages...) and how it finds the extension for events. A name already bound
 * (with or without "Context") is left to its endpoint. Returns the names it bound.
 */
using EditorModule.MessageSystem;
using MessageBus;
using Ninject;

namespace ExtensionsBridge;

internal static class ExtensionEndPoints
{
    public static IReadOnlySet<string> Register(IKernel kernel)
    {
        var bound = kernel.GetBindings(typeof(IMessageEndPoint)).Select(binding => binding.Metadata.Name).ToHashSet();
        var registered = new HashSet<string>();

        foreach (var endPoint in kernel.GetAll<ExtensionPluginCompositionRoot>().OfType<IMessageEndPoint>())
        {
            var name = EndPointName(endPoint.GetType());
            if (bound.Contains(name) || bound.Contains(name + "Context") || !registered.Add(name))
                continue;

            kernel.Bind<IMessageEndPoint>().ToConstant(endPoint).Named(name);
        }

        return registered;
    }

    /// <summary>
    /// The first segment of a type's namespace, the endpoint name the broker derives from a
    /// message type of that namespace.
    /// </summary>
    public static string EndPointName(Type type)
    {
        var ns = type.Namespace ?? string.Empty;
        var dot = ns.IndexOf('.');
        return dot < 0 ? ns : ns[..dot];
    }
}
