/*
 * The identifiers of the library manager extension: its URN namespace, the URN of its document
 * (the library-manager tab, "urn:libraryManager:libraries") and the tab's title.
 */
using UniformResourceName;

namespace LibraryManager.Constants;

public static class ExtensionConstants
{
    public static readonly Nid NamespaceIdentifier = new("libraryManager");

    public static readonly Urn DocumentUrn = new(NamespaceIdentifier, "libraries");

    public const string DocumentTitle = "Библиотеки";
}
