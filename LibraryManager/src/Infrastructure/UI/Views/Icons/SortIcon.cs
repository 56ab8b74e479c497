/*
 * Sort button: three lines of falling length.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class SortIcon() : IconControl(16,
    ("M2,4 H14 M4,8 H12 M6,12 H10", null, Outline("#FFFFFF")));
