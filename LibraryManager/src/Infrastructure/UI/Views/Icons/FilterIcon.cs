/*
 * Filter button: a funnel.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class FilterIcon() : IconControl(16,
    ("M2,3 H14 L9.5,8.5 V13 L6.5,11.5 V8.5 Z", null, Outline("#FFFFFF")));
