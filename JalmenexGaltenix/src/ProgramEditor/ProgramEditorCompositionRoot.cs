/*
 * The program editor as the plug-ins bridge and the document dock see a plug-in: the shell's own
 * PluginCompositionRoot (the program binds it in the main kernel beside the plug-ins loaded from
 * their folder). Its document factory has the URN ProjectTree stores for programs, functions and
 * function blocks (urn:programm_editor.plugin, the "Editor" of the device target), so their tabs
 * open here and the bridge forwards the commands for them to its message consumer. It takes the
 * host's error agent, event handler, bus and return address, and the language server agent when a
 * core service provides one.
 */
using AgentModel.Contract;
using Avalonia.Controls.Templates;
using EditorModule.MessageSystem;
using LanguageServerProxy.Messages;
using MessageBus;
using Ninject;
using UniformResourceName;

namespace JalmenexGaltenix.Infrastructure.ProgramEditor;

public sealed class ProgramEditorCompositionRoot : PluginCompositionRoot, IDocumentFactoryV2
{
    public const string PluginName = "programm_editor.plugin";

    private readonly ProgramEditors _editors;
    private readonly IMessageConsumer _messageConsumer;

    public ProgramEditorCompositionRoot(
        IAgent<Exception> errorHandler,
        IEventHandler eventHandler,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        [Optional] IAgent<ILanguageServerMessage>? languageServer)
    {
        DocumentUrn = Urn.FromNss(PluginName);
        var projectTree = new ProjectTreeClient(messageBus, returnAddress);
        _editors = new ProgramEditors(DocumentUrn, eventHandler, new LanguageServerSession(languageServer, projectTree), projectTree, errorHandler);
        _messageConsumer = new ProgramEditorMessageConsumer(_editors);
        ViewLocator = new CachedViewLocator(name =>
            name == typeof(ProgramEditorPresenter).FullName ? typeof(ProgramEditorView).FullName : null);
    }

    public Urn DocumentUrn { get; }

    public override IDataTemplate ViewLocator { get; }

    /// <summary>
    /// The tab of the component; its view is made with the tab as its data.
    /// </summary>
    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        var presenter = _editors.Open(componentUId);
        presenter.Content = new Func<IServiceProvider, object>(_ => new ProgramEditorView { DataContext = presenter });
        return Task.FromResult<TabDocument>(presenter);
    }

    public override IEnumerable<IMessageConsumer> GetMessageConsumersV2()
    {
        yield return _messageConsumer;
    }

    public override IEnumerable<IDocumentFactoryV2> GetDocumentFactoryV2()
    {
        yield return this;
    }
}
