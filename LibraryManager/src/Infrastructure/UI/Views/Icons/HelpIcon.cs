/*
 * Help mark beside "don't ask again": a question mark in a ring.
 */
namespace LibraryManager.Infrastructure.UI.Views.Icons;

public sealed class HelpIcon() : IconControl(20,
    ("M2,10 A8,8 0 1 0 18,10 A8,8 0 1 0 2,10 Z", null, Outline("#7D8394")),
    ("M7.5,7.8 A2.5,2.5 0 1 1 10,10.3 V11.6", null, Outline("#7D8394")),
    ("M9.2,14.5 A0.8,0.8 0 1 0 10.8,14.5 A0.8,0.8 0 1 0 9.2,14.5 Z", Fill("#7D8394"), null));
