/*
 * Makes the library-manager tab (URN urn:libraryManager:libraries) when the host's document dock
 * opens that URN: a presenter around a new view model, which starts loading the library state of
 * the open project. The component id the host gives is kept on the tab; the factory needs none.
 * The first tab adds the markdown renderer's styles and resources (LiveMarkdown, which the host
 * does not know) to the running application, as its README page needs them, and gives the README
 * the light text of the tab's dark pages (the host's theme may be light).
 */
using Avalonia.Controls.Documents;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using EditorModule.MessageSystem;
using LibraryManager.Application.Services;
using LibraryManager.Constants;
using LibraryManager.Infrastructure.UI.Presenters;
using LibraryManager.Infrastructure.UI.Services;
using LibraryManager.Infrastructure.UI.ViewModels;
using LibraryManager.Infrastructure.UI.Views;
using LiveMarkdown.Avalonia;
using UniformResourceName;

namespace LibraryManager.Infrastructure.DocumentFactory;

internal sealed class LibraryManagerDocumentFactory(
    ILibraryManagerService libraryManagerService,
    ISessionStorageService sessionStorageService,
    INotificationService notificationService) : IDocumentFactoryV2
{
    private static readonly Uri MarkdownStyles = new("avares://LiveMarkdown.Avalonia/Styles.axaml");
    private static readonly Uri MarkdownResources = new("avares://LiveMarkdown.Avalonia/Defaults.axaml");
    private const string ReadmeForeground = "#E6E6E6";

    private bool _markdownThemeAdded;

    public Urn DocumentUrn => ExtensionConstants.DocumentUrn;

    public Task<TabDocument> CreateDocument(Guid componentUId)
    {
        AddMarkdownTheme();
        return Task.FromResult<TabDocument>(new LibraryManagerPresenter(
            new LibraryManagerViewModel(libraryManagerService, sessionStorageService, notificationService),
            componentUId));
    }

    /// <summary>
    /// Once, and only while an application runs (the dock calls this on the UI thread). The
    /// renderer's assembly is loaded first (it lies beside the plug-in), so that its avares://
    /// resources can be found.
    /// </summary>
    private void AddMarkdownTheme()
    {
        if (_markdownThemeAdded || Avalonia.Application.Current is not { } application)
            return;

        _markdownThemeAdded = true;
        _ = typeof(MarkdownRenderer).Assembly;
        application.Resources.MergedDictionaries.Add(new ResourceInclude(MarkdownResources) { Source = MarkdownResources });
        application.Styles.Add(new StyleInclude(MarkdownStyles) { Source = MarkdownStyles });
        application.Styles.Add(new Style(selector => selector.OfType<PackageDetailView>().Descendant().OfType<MarkdownRenderer>())
        {
            Setters = { new Setter(TextElement.ForegroundProperty, new SolidColorBrush(Color.Parse(ReadmeForeground))) }
        });
    }
}
