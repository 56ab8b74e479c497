/*
 * CompositionRoot.cs imports LibraryManager.Infrastructure.UI.ViewLocator, but its view locator is
 * EditorModule.MessageSystem's CachedViewLocator (a locator of that name here would be ambiguous);
 * this empty type only gives the imported namespace a member.
 */
namespace LibraryManager.Infrastructure.UI.ViewLocator;

internal static class NamespaceMarker;
