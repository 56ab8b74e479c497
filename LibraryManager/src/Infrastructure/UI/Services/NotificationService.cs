/*
 * Shows the library manager's notifications as Avalonia toasts in the corner of the program's main
 * window (one notification manager made for that window on first use). Calls from any thread are
 * posted to the UI thread; with no desktop main window nothing is shown.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;
using Notification = Avalonia.Controls.Notifications.Notification;

namespace LibraryManager.Infrastructure.UI.Services;

internal sealed class NotificationService : INotificationService
{
    private const int MaxItems = 3;

    private WindowNotificationManager? _manager;
    private Window? _managerWindow;

    public void ShowSuccess(string title) => Show(title, null, NotificationType.Success);

    public void ShowError(string title, string? details = null) => Show(title, details, NotificationType.Error);

    public void ShowInfo(string title, string? details = null) => Show(title, details, NotificationType.Information);

    public void ShowWarning(string title, string? details = null) => Show(title, details, NotificationType.Warning);

    private void Show(string title, string? details, NotificationType type) =>
        Dispatcher.UIThread.Post(() => Manager()?.Show(new Notification(title, details, type)));

    private WindowNotificationManager? Manager()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
            return null;

        if (_manager is null || !ReferenceEquals(_managerWindow, window))
        {
            _manager = new WindowNotificationManager(window)
            {
                Position = NotificationPosition.BottomRight,
                MaxItems = MaxItems
            };
            // The manager shows notifications once its template is applied: apply it now, so that
            // the first one is not dropped.
            _manager.ApplyTemplate();
            _managerWindow = window;
        }

        return _manager;
    }
}
