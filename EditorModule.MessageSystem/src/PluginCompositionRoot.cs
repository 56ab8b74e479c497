/*
 * Base of an editor plug-in's composition root: the class in a DLL of <program>/Plugins that the
 * host's loader binds (its direct base must be this class). The host reads from it the message
 * consumers it forwards editor commands and events to, the document factories that open the
 * plug-in's tabs, and the view locator that turns its presenters into views. Instance holds what
 * the plug-ins share with the host, and exists whether or not any plug-in is loaded.
 */
using System.Collections.Concurrent;
using Avalonia.Controls.Templates;

namespace EditorModule.MessageSystem;

public abstract class PluginCompositionRoot
{
    public static SharedState Instance { get; } = new();

    /// <summary>
    /// The receivers of the messages the host forwards to this plug-in; none unless overridden.
    /// </summary>
    public virtual IEnumerable<IMessageConsumer> GetMessageConsumersV2() => [];

    /// <summary>
    /// The factories of the plug-in's documents, one per document URN; none unless overridden.
    /// </summary>
    public virtual IEnumerable<IDocumentFactoryV2> GetDocumentFactoryV2() => [];

    public abstract IDataTemplate ViewLocator { get; }

    public sealed class SharedState
    {
        /// <summary>
        /// The error channels the plug-ins add; the host joins the ones present when it first
        /// needs its error channel.
        /// </summary>
        public ConcurrentBag<IErrorChannel> ErrorChannels { get; } = [];
    }
}
