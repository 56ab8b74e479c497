/*
 * Declares asynchronous notifications, each carrying one message string, for failed loading of
 * attached libraries and for completed or failed library attachment and detachment.
 */
using System.Threading.Tasks;

namespace LibraryManager.Application.Services
{
    /// <summary>
    /// サービス層から発生するイベントを配信するインターフェース
    /// </summary>
    internal interface IEventBroadcastService
    {
        Task BroadcastAttachedLibrariesLoadingFailedAsync(string message);
        Task BroadcastLibraryAttachmentCompletedAsync(string message);
        Task BroadcastLibraryAttachmentFailedAsync(string message);
        Task BroadcastLibraryDetachmentCompletedAsync(string message);
        Task BroadcastLibraryDetachmentFailedAsync(string message);
    }
}
