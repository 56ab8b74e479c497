/*
 * Back button of the detail page: an arrow to the left.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class BackArrowIcon() : IconControl(16,
    ("M7,3 L2,8 L7,13 M2,8 H14", null, Outline("#FFFFFF")));
