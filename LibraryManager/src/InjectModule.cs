/*
 * Declares the Ninject bindings that the composition root's kernel loads. Every binding is
 * singleton-scoped, so each interface maps to one shared instance per kernel. The adapter and the
 * document factory bound to themselves receive those same service instances.
 */
using System.Net.Http;
using LibraryManager.Application.Services;
using LibraryManager.Infrastructure.DocumentFactory;
using LibraryManager.Infrastructure.Messaging;
using LibraryManager.Infrastructure.UI.CommandHandlers;
using LibraryManager.Infrastructure.UI.Services;
using LibraryManager.Infrastructure.UI.ViewModels;
using Ninject.Modules;

namespace LibraryManager
{
    class InjectModule : NinjectModule
    {
        public override void Load()
        {
            // These concrete types are bound to themselves so the composition root can resolve
            // them directly by class.
            Bind<MessageAdapter>().ToSelf().InSingletonScope();
            Bind<LibraryManagerDocumentFactory>().ToSelf().InSingletonScope();

            //Services
            Bind<IEventBroadcastService>().To<EventBroadcastService>().InSingletonScope();
            Bind<ISessionContext>().To<SessionContext>().InSingletonScope();
            Bind<ISessionStorageService>().To<SessionStorageService>().InSingletonScope();
            Bind<IFortService>().To<FortService>().InSingletonScope();
            Bind<ILocalRegistryService>().To<LocalRegistryService>().InSingletonScope();
            Bind<ILibraryManagerService>().To<LibraryManagerService>().InSingletonScope();
            Bind<INotificationService>().To<NotificationService>().InSingletonScope();
        }
    }
}
