/*
 * The Ninject bindings of the configuration editor's own kernel (the composition root adds the
 * host's agents, the message bus and the device library wrapper). Everything is one instance per
 * kernel: the device controller, its coordinator and the storages are shared by the editors, the
 * message adapter and the document factories.
 */
using ConfigurationEditor.Application.Contracts;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.DeviceCache;
using ConfigurationEditor.Application.Infrastructure;
using ConfigurationEditor.Application.Infrastructure.DocumentFactories;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.Application.Services.DeviceOperations;
using Ninject.Modules;

namespace ConfigurationEditor.Application;

internal sealed class InjectModule : NinjectModule
{
    public override void Load()
    {
        // Devices
        Bind<IDeviceStructsCache>().To<DeviceStructsCache>().InSingletonScope();
        Bind<IFindDevicesService>().To<FindDevicesService>().InSingletonScope();
        Bind<IGetDeviceConfigService>().To<GetDeviceConfigService>().InSingletonScope();
        Bind<IDeviceConfigReader>().To<DeviceConfigReader>().InSingletonScope();
        Bind<IDeviceConfigWriter>().To<DeviceConfigWriter>().InSingletonScope();
        Bind<IDeviceRebootService>().To<DeviceRebootService>().InSingletonScope();
        Bind<IDeviceServiceCoordinator>().To<DeviceServiceCoordinator>().InSingletonScope();

        // Offline catalogue
        Bind<ReadOfflineInfoService>().ToSelf().InSingletonScope();
        Bind<IDeviceOfflineInfoService>().To<DeviceOfflineInfoService>().InSingletonScope();

        // Project components
        Bind<IMemoryStorage>().To<MemoryStorage>().InSingletonScope();
        Bind<IFileStorage>().To<FileStorage>().InSingletonScope();
        Bind<IRepository>().To<Repository>().InSingletonScope();
        Bind<IEventBroadcastService>().To<EventBroadcastService>().InSingletonScope();
        Bind<DeviceController, IDomainController>().To<DeviceController>().InSingletonScope();
        Bind<IValidationService>().To<ValidationService>().InSingletonScope();

        // Bus and editors
        Bind<DeviceComponentLoader>().ToSelf().InSingletonScope();
        Bind<MessageAdapter>().ToSelf().InSingletonScope();
        Bind<OnlineDeviceAddingDocumentFactory>().ToSelf().InSingletonScope();
        Bind<ParameterTreeDocumentFactory>().ToSelf().InSingletonScope();
    }
}
