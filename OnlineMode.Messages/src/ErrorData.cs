/*
 * The error an online-mode failure reports to the user: a title, a text and whether it is only a
 * warning.
 */
namespace OnlineMode.Messages;

public sealed record ErrorData(bool IsWarning, string Header, string Message);
