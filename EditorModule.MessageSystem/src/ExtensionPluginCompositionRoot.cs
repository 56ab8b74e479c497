/*
 * Base of an extension plug-in's composition root: the class in a DLL of
 * <program>/ExtensionPlugins that the host's loader binds (its direct base must be this class).
 * An extension names itself by a namespace identifier and gives the host its document factories
 * and its view locator; an extension that is also an IMessageEndPoint takes part in the bus
 * through the extensions bridge.
 */
using Avalonia.Controls.Templates;
using UniformResourceName;

namespace EditorModule.MessageSystem;

public abstract class ExtensionPluginCompositionRoot
{
    public abstract IEnumerable<IDocumentFactoryV2> GetDocumentFactory();

    public abstract Nid NamespaceIdentifier { get; }

    public abstract IDataTemplate ViewLocator { get; }
}
