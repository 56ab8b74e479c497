/*
 * The library-manager tab in the host's document dock. Its Context (the dockable's own context)
 * is the view model the view shows (LibraryManagerView binds Context.CurrentContent); the view
 * locator turns this type's name into LibraryManager.Infrastructure.UI.Views.LibraryManagerView.
 * The tab has nothing to save.
 */
using EditorModule.MessageSystem;
using LibraryManager.Constants;
using LibraryManager.Infrastructure.UI.ViewModels;

namespace LibraryManager.Infrastructure.UI.Presenters;

internal sealed class LibraryManagerPresenter : TabDocument
{
    public LibraryManagerPresenter(LibraryManagerViewModel context, Guid componentUId)
    {
        Context = context;
        ComponentUId = componentUId;
        DocumentUrn = ExtensionConstants.DocumentUrn;
        Id = ExtensionConstants.DocumentUrn.ToString();
        Title = ExtensionConstants.DocumentTitle;
    }
}
