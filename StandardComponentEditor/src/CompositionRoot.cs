/*
 * Sets up the plugin for the host. It builds a Ninject kernel from InjectModule and adds the
 * host's error, log and event agents to that kernel. It then exposes one message adapter, this
 * object as the document factory, and a view locator. Each editor tab comes from CreateDocument,
 * which resolves a new EditorPresenter and has the show-parameters service fill it for the given
 * component.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Styling;
using EditorModule.MessageSystem;
using Ninject;
using StandardComponentEditor.Application;
using StandardComponentEditor.Infrastructure.Adapters;
using System;
using System.Collections.Generic;
using UniformResourceName;

namespace StandardComponentEditor;

public class CompositionRoot : PluginCompositionRoot, IDocumentFactoryV2, IDocumentFactory
{
    private readonly MessageAdapter _messageAdapter;
    private readonly IShowParametersInEditorService _showParametersInEditorService;
    private readonly StandardKernel _kernel;

    public CompositionRoot(AgentModel.Contract.IAgent<Exception> errorHandler,
        AgentModel.Contract.IAgent<AgentModel.Contract.LogMessage> logAgent, IEventHandler eventHandler,
        MessageBus.IMessageBus messageBus, [Optional] LanguageServerGateway.Contract.ILanguageServerGateway? languageServerGateway)
    {
        DocumentUrn = Urn.FromNss(Application.Constants.PluginName);
        _kernel = new StandardKernel(new InjectModule());
        _kernel.Bind<AgentModel.Contract.IAgent<AgentModel.Contract.LogMessage>>().ToConstant(logAgent).InSingletonScope();
        _kernel.Bind<AgentModel.Contract.IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
        _kernel.Bind<IEventHandler>().ToConstant(eventHandler).InSingletonScope();
        // The bus asks ProjectTree about a component opened for the first time; the language-server
        // gateway (a core service of the program, absent when none is loaded) completes the
        // channel fields.
        _kernel.Bind<MessageBus.IMessageBus>().ToConstant(messageBus).InSingletonScope();
        if (languageServerGateway is not null)
            _kernel.Bind<LanguageServerGateway.Contract.ILanguageServerGateway>().ToConstant(languageServerGateway).InSingletonScope();
        // These resolutions come after the three constant bindings so that anything they depend on
        // can find the host's agents, including the dispatcher factories that ask the kernel for
        // IAgent<Exception> and IAgent<LogMessage>.
        _messageAdapter = _kernel.Get<MessageAdapter>();
        _showParametersInEditorService = _kernel.Get<IShowParametersInEditorService>();
        // Turns a presenter type name into its view type name. For example,
        // StandardComponentEditor.Infrastructure.Adapters.EditorPresenter becomes
        // StandardComponentEditor.Infrastructure.Details.Views.EditorView. Names outside the
        // Adapters namespace return null.
        ViewLocator = new CachedViewLocator(s =>
        {
            if (!s.Contains("StandardComponentEditor.Infrastructure.Adapters")) return null;
            return s.Replace("StandardComponentEditor.Infrastructure.Adapters", "StandardComponentEditor.Infrastructure.Details.Views").Replace("Presenter", "View");
        });
        IncludeAdditionalNugetLibraryStyles();
    }

    public Urn DocumentUrn { get; }

    public System.Threading.Tasks.Task<TabDocument> CreateDocument(Guid componentUId)
    {
        // EditorPresenter has a transient binding, so every call builds a separate presenter and
        // each tab keeps its own state.
        var editorPresenter = _kernel.Get<EditorPresenter>();
        _showParametersInEditorService.Handle(new ShowParametersInEditor(componentUId, editorPresenter));
        // The presenter itself is the tab document, and the returned task is already completed.
        return System.Threading.Tasks.Task.FromResult<TabDocument>(editorPresenter);
    }
    public override IEnumerable<IMessageConsumer> GetMessageConsumersV2()
    {
        // Every enumeration returns the same singleton adapter.
        yield return _messageAdapter;
    }
    public override IEnumerable<IDocumentFactoryV2> GetDocumentFactoryV2()
    {
        yield return this;
    }

    public override IDataTemplate ViewLocator { get; }
    
    /// <summary>
    /// When no Avalonia application exists yet, Current is null and no style is added.
    /// </summary>
    private static void IncludeAdditionalNugetLibraryStyles()
    {
        Avalonia.Application.Current?.Styles.Add(new StyleInclude(new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml"))
        {
            Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
        });
    }
}
