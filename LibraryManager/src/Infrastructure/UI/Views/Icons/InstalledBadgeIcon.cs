/*
 * Check mark of the badge of an attached library.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class InstalledBadgeIcon() : IconControl(12,
    ("M2.5,6.5 L5,9 L9.5,3.5", null, Outline("#FFFFFF")));
