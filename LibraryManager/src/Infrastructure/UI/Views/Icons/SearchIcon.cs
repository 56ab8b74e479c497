/*
 * Magnifier of the search box.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class SearchIcon() : IconControl(16,
    ("M2,7 A5,5 0 1 0 12,7 A5,5 0 1 0 2,7 Z M10.6,10.6 L14,14", null, Outline("#AFB2B9")));
