/*
 * Opens the project tree's dialogs as modal windows over the main window (or as plain windows
 * while there is none) and hands back what the user chose: the message box, the removal
 * confirmation with "do not ask again", the programs to link to a task and the configurator
 * device to import tags from. Also the few layout pieces the dialogs share.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Application.Messages;
using Application.Messages.ProjectTree;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Views.Dialogs;

public static class ProjectTreeDialogs
{
    public static Task ShowMessage(MessageData message) => ShowModal(new ProjectTreeMessageDialog(message));

    public static async Task<ConfirmationDialogResult> Confirm(string message, bool notAskMoreState)
    {
        var dialog = new ProjectTreeConfirmationDialog(message, notAskMoreState);
        await ShowModal(dialog);
        return dialog.Result;
    }

    /// <summary>
    /// The programs the user ticked; empty when the dialog was cancelled.
    /// </summary>
    public static async Task<IReadOnlyList<string>> SelectPrograms(string taskName, IReadOnlyList<string> programs)
    {
        var dialog = new ProjectTreeSelectProgramsDialog(taskName, programs);
        await ShowModal(dialog);
        return dialog.Result;
    }

    /// <summary>
    /// The id of the chosen configurator device; null when the dialog was cancelled.
    /// </summary>
    public static async Task<Guid?> SelectConfiguratorDevice(IReadOnlyList<(Guid UniqueId, string Name)> devices)
    {
        var dialog = new ProjectTreeConfiguratorDeviceSelectionDialog(devices);
        await ShowModal(dialog);
        return dialog.Result;
    }

    private static async Task ShowModal(Window dialog)
    {
        if ((global::Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is { IsVisible: true } owner)
        {
            await dialog.ShowDialog(owner);
            return;
        }

        var closed = new TaskCompletionSource();
        dialog.Closed += (_, _) => closed.TrySetResult();
        dialog.Show();
        await closed.Task;
    }

    internal static void Prepare(Window dialog, string title)
    {
        dialog.Title = title;
        dialog.SizeToContent = SizeToContent.WidthAndHeight;
        dialog.CanResize = false;
        dialog.ShowInTaskbar = false;
        dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        dialog.MinWidth = 320;
    }

    internal static Button Button(string text, Action onClick, bool isDefault = false, bool isCancel = false)
    {
        var button = new Button { Content = text, MinWidth = 80, IsDefault = isDefault, IsCancel = isCancel, HorizontalContentAlignment = HorizontalAlignment.Center };
        button.Click += (_, _) => onClick();
        return button;
    }

    internal static StackPanel ButtonRow(params Button[] buttons)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
        row.Children.AddRange(buttons);
        return row;
    }

    internal static TextBlock Text(string text) => new() { Text = text, TextWrapping = global::Avalonia.Media.TextWrapping.Wrap, MaxWidth = 440 };

    internal static StackPanel Body(params Control[] controls)
    {
        var body = new StackPanel { Margin = new global::Avalonia.Thickness(16), Spacing = 12 };
        body.Children.AddRange(controls);
        return body;
    }
}
