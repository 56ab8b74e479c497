/*
 * Builds the plug-in's object graph with a Ninject kernel and hands it to the host editor. The
 * constructor registers the host's error, log and message bus agents in the kernel. It then
 * resolves the message adapter and the single document factory from that kernel. The host reads
 * the document factories and the view locator from the overrides. Every message, event check or
 * error it routes to this endpoint is passed straight to the adapter.
 */
using AgentModel.Contract;
using EditorModule.MessageSystem;
using LibraryManager.Application.Services;
using LibraryManager.Constants;
using LibraryManager.Infrastructure.UI.ViewLocator;
using MessageBus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniformResourceName;
using LibraryManager.Infrastructure.DocumentFactory;
using LibraryManager.Infrastructure.Messaging;
using Ninject;
using Avalonia.Controls.Templates;
using Avalonia.Controls;

namespace LibraryManager
{
    public class CompositionRoot : ExtensionPluginCompositionRoot,IMessageEndPoint
    {
        public CompositionRoot(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus)
        {
            _documentFactories = new List<IDocumentFactoryV2>();
            NamespaceIdentifier = ExtensionConstants.NamespaceIdentifier;
            var kernel = new StandardKernel(new InjectModule());

            // The host's agents are bound as constants before anything is resolved, so every
            // service the kernel builds shares these same instances.
            kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
            kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
            kernel.Bind<IMessageBus>().ToConstant(messageBus).InSingletonScope();

            _messageAdapter = kernel.Get<MessageAdapter>();
            _documentFactories.Add(kernel.Get<LibraryManagerDocumentFactory>());
        }
        private readonly MessageAdapter _messageAdapter;
        private readonly IList<IDocumentFactoryV2> _documentFactories;
        public override IEnumerable<IDocumentFactoryV2> GetDocumentFactory()
        {
            return _documentFactories;
        }

        public override Nid NamespaceIdentifier { get; }

        public override IDataTemplate ViewLocator
        {
            get
            {
                // Turns a data context type name into a view type name:
                // "LibraryManager.Infrastructure.UI.FooPresenter" becomes
                // "LibraryManager.Infrastructure.UI.FooView". Names outside that namespace yield
                // null.
                return new CachedViewLocator(dataContextTypeName =>
                {
                    if (dataContextTypeName.Contains("LibraryManager.Infrastructure"))
                    {
                        return dataContextTypeName.Replace("Presenter", "View");
                    }
                    return null;
                });
            }
        }
        public Task Handle(Message command)
        {
            return _messageAdapter.Handle(command);
        }

        public bool CanHandle(Event @event)
        {
            return _messageAdapter.CanHandle(@event);
        }

        public Task UnhandledError(Exception exception)
        {
            return _messageAdapter.UnhandledError(exception);
        }
    }
}
