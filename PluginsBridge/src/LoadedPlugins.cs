/*
 * The editor plug-ins and extension plug-ins the program loaded (bound in the main kernel by the
 * folder loader), resolved from the kernel on first use, and what the host's document dock needs
 * from them: the factories of their documents and the view locators of their presenters. The
 * plug-ins' constructors add styles to the running application, so the first use belongs on the
 * UI thread.
 */
using System.Collections.Immutable;
using Avalonia.Controls.Templates;
using EditorModule.MessageSystem;
using Ninject;
using Ninject.Syntax;

namespace PluginsBridge;

public sealed class LoadedPlugins(IResolutionRoot resolutionRoot)
{
    private readonly Lazy<ImmutableArray<PluginCompositionRoot>> _plugins =
        new(() => [.. resolutionRoot.GetAll<PluginCompositionRoot>()]);

    private readonly Lazy<ImmutableArray<ExtensionPluginCompositionRoot>> _extensions =
        new(() => [.. resolutionRoot.GetAll<ExtensionPluginCompositionRoot>()]);

    public ImmutableArray<PluginCompositionRoot> Plugins => _plugins.Value;

    public ImmutableArray<ExtensionPluginCompositionRoot> Extensions => _extensions.Value;

    /// <summary>
    /// The document factories of every plug-in and every extension plug-in, each asked anew.
    /// </summary>
    public IEnumerable<IDocumentFactoryV2> DocumentFactories =>
        Plugins.SelectMany(plugin => plugin.GetDocumentFactoryV2())
            .Concat(Extensions.SelectMany(extension => extension.GetDocumentFactory()));

    public IEnumerable<IDataTemplate> ViewLocators =>
        Plugins.Select(plugin => plugin.ViewLocator)
            .Concat(Extensions.Select(extension => extension.ViewLocator));

    /// <summary>
    /// The plug-ins addressed by a URN: those with a document factory of that URN.
    /// </summary>
    public IEnumerable<PluginCompositionRoot> PluginsOf(UniformResourceName.Urn urn) =>
        Plugins.Where(plugin => plugin.GetDocumentFactoryV2().Any(factory => factory.DocumentUrn == urn));
}
