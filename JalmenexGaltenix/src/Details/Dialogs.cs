/*
 * Shows the shell's dialogs from any thread: each is built and shown on the UI thread, over the
 * main window when it is open, and the returned task completes with the dialog's result.
 */
using Application.Messages;
using Application.Messages.ProjectTree;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using JalmenexGaltenix.Views;

namespace JalmenexGaltenix.Infrastructure.Details;

public static class Dialogs
{
    /// <summary>
    /// The main window of the running program, or null before it is shown.
    /// </summary>
    public static Window? Owner =>
        (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    public static Task<TResult> Show<TResult>(Func<DialogWindow<TResult>> createDialog) =>
        Dispatcher.UIThread.InvokeAsync(() => createDialog().ShowAsync(Owner));

    public static Task<bool?> ShowMessage(MessageData data) =>
        Show(() => new MessageBoxWindow(data));

    public static Task<ConfirmationDialogResult> ShowConfirmation(string message, bool notAskMoreState) =>
        Show(() => new ConfirmationWindow(message, notAskMoreState));
}
