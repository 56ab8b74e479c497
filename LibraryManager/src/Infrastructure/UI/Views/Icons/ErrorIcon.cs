/*
 * Error mark of the error panel: an exclamation mark on a red disc.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class ErrorIcon() : IconControl(16,
    ("M1,8 A7,7 0 1 0 15,8 A7,7 0 1 0 1,8 Z", Fill("#E5484D"), null),
    ("M8,4.5 V9", null, Outline("#FFFFFF")),
    ("M7.1,11.5 A0.9,0.9 0 1 0 8.9,11.5 A0.9,0.9 0 1 0 7.1,11.5 Z", Fill("#FFFFFF"), null));
