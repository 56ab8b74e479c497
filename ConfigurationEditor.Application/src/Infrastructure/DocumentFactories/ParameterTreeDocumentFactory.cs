/*
 * Makes the parameter tree tab of a configurator device when the host's document dock opens the
 * URN configuratorV2:parameter_tree_editor.extension for the device's component; the tab starts
 * loading the device (from its component files when it is not loaded yet) at once.
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.ViewModels;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Application.Infrastructure.DocumentFactories;

internal sealed class ParameterTreeDocumentFactory(
    DeviceController controller,
    DeviceComponentLoader loader,
    IValidationService validation) : IDocumentFactoryV2
{
    public Urn DocumentUrn => ParameterTreePresenter.DocumentUrnOf;

    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        var presenter = new ParameterTreePresenter(componentUId, controller, loader, validation);
        _ = presenter.Load();
        return Task.FromResult<TabDocument>(presenter);
    }
}
