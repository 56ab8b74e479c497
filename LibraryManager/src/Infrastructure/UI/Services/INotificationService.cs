using Avalonia.Controls.Notifications;
using Notification = Avalonia.Controls.Notifications.Notification;

namespace LibraryManager.Infrastructure.UI.Services;

/// <summary>
/// 通知のサービス層を管理するインターフェース
/// </summary>
internal interface INotificationService
{
    /// <summary>
    /// 成功メッセージを表示する
    /// </summary>
    /// <param name="title">タイトル</param>
    void ShowSuccess(string title);
    /// <summary>
    /// エラーメッセージを表示する
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="details">付加情報</param>
    void ShowError(string title, string? details = null);
    /// <summary>
    /// 情報メッセージを表示する
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="details">付加情報</param>
    void ShowInfo(string title, string? details = null);
    /// <summary>
    /// 警告メッセージを表示する
    /// </summary>
    /// <param name="title">タイトル</param>
    /// <param name="details">付加情報</param>
    void ShowWarning(string title, string? details = null);
}
