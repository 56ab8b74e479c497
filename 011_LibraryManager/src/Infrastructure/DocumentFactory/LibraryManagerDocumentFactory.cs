/*
 * Makes the library-manager tab (URN urn:libraryManager:libraries) when the host's document dock
 * opens that URN: a presenter around a new view model, which starts loading the library state of
 * the open project. The component id the host gives is kept on the tab; the factory needs none.
 */
using EditorModule.MessageSystem;
using LibraryManager.Application.Services;
using LibraryManager.Constants;
using LibraryManager.Infrastructure.UI.Presenters;
using LibraryManager.Infrastructure.UI.Services;
using LibraryManager.Infrastructure.UI.ViewModels;
using UniformResourceName;

namespace LibraryManager.Infrastructure.DocumentFactory;

internal sealed class LibraryManagerDocumentFactory(
    ILibraryManagerService libraryManagerService,
    ISessionStorageService sessionStorageService,
    INotificationService notificationService) : IDocumentFactoryV2
{
    public Urn DocumentUrn => ExtensionConstants.DocumentUrn;

    public Task<TabDocument> CreateDocument(Guid componentUId) =>
        Task.FromResult<TabDocument>(new LibraryManagerPresenter(
            new LibraryManagerViewModel(libraryManagerService, sessionStorageService, notificationService),
            componentUId));
}
