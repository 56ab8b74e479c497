/*
 * Mark of the detach confirmation, drawn on its blue disc: an exclamation mark.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class StatusIcon() : IconControl(28,
    ("M14,7.5 V16", null, Outline("#FFFFFF", 2.5)),
    ("M12.6,20 A1.4,1.4 0 1 0 15.4,20 A1.4,1.4 0 1 0 12.6,20 Z", Fill("#FFFFFF"), null));
