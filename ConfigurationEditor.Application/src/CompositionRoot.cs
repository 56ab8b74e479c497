/*
 * The configuration editor's extension plug-in root, bound by the host's loader from
 * ExtensionPlugins/ConfigurationEditor/ and put on the bus by the extensions bridge as the endpoint
 * "ConfigurationEditor" (the first segment of this namespace, where the ConfigurationEditor.Messages
 * commands go). It builds the plug-in's kernel with the host's error, log and bus agents and the
 * device library (the native CsDev library, or without it the simulated devices of the setting,
 * see SimulatedDevices), and gives the host the two editors' document factories (device adding,
 * parameter tree) and the view locator of their presenters. Every endpoint call goes to the
 * message adapter.
 */
using AgentModel.Contract;
using Avalonia.Controls.Templates;
using ConfigurationEditor.Application.CsDevMock;
using ConfigurationEditor.Application.Infrastructure;
using ConfigurationEditor.Application.Infrastructure.DocumentFactories;
using DotnetApplicationSettings;
using EditorModule.MessageSystem;
using MessageBus;
using Ninject;
using UniformResourceName;

namespace ConfigurationEditor.Application;

public class CompositionRoot : ExtensionPluginCompositionRoot, IMessageEndPoint
{
    private readonly MessageAdapter _messageAdapter;
    private readonly IReadOnlyList<IDocumentFactoryV2> _documentFactories;

    public CompositionRoot(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus,
        ISettingsProvider settingsProvider)
    {
        var kernel = new StandardKernel(new InjectModule());

        // Bound before anything is resolved, so every service shares these instances.
        kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
        kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
        kernel.Bind<IMessageBus>().ToConstant(messageBus).InSingletonScope();
        kernel.Bind<ICsDevWrapper>().ToConstant(SimulatedDevices.CreateWrapper(settingsProvider, logAgent)).InSingletonScope();

        _messageAdapter = kernel.Get<MessageAdapter>();
        _documentFactories =
        [
            kernel.Get<OnlineDeviceAddingDocumentFactory>(),
            kernel.Get<ParameterTreeDocumentFactory>()
        ];
    }

    public override IEnumerable<IDocumentFactoryV2> GetDocumentFactory() => _documentFactories;

    public override Nid NamespaceIdentifier => Constants.NamespaceIdentifier;

    /// <summary>
    /// "ConfigurationEditor.Application.ViewModels.XPresenter" is shown by
    /// "ConfigurationEditor.Application.Views.XView".
    /// </summary>
    public override IDataTemplate ViewLocator { get; } = new CachedViewLocator(presenterTypeName =>
        presenterTypeName.StartsWith("ConfigurationEditor.Application.ViewModels.", StringComparison.Ordinal)
        && presenterTypeName.EndsWith("Presenter", StringComparison.Ordinal)
            ? presenterTypeName.Replace(".ViewModels.", ".Views.")[..^"Presenter".Length] + "View"
            : null);

    public Task Handle(Message command) => _messageAdapter.Handle(command);

    public bool CanHandle(MessageBus.Event @event) => _messageAdapter.CanHandle(@event);

    public Task UnhandledError(Exception exception) => _messageAdapter.UnhandledError(exception);
}
