/*
 * Makes the device adding tab when the host's document dock opens the URN
 * configuratorV2:online_device_adding_editor.extension for a project component (the component the
 * devices are added for); the tab works on the shared device controller and services.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.Application.ViewModels;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Application.Infrastructure.DocumentFactories;

internal sealed class OnlineDeviceAddingDocumentFactory(
    DeviceController controller,
    IFindDevicesService findDevicesService,
    IGetDeviceConfigService getDeviceConfigService,
    IDeviceOfflineInfoService offlineInfoService,
    IValidationService validation) : IDocumentFactoryV2
{
    public Urn DocumentUrn => OnlineDeviceAddingPresenter.DocumentUrnOf;

    public Task<TabDocument> CreateDocument(Guid componentUId) =>
        Task.FromResult<TabDocument>(new OnlineDeviceAddingPresenter(componentUId, controller, findDevicesService,
            getDeviceConfigService, offlineInfoService, validation));
}
