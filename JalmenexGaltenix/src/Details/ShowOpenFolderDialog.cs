/*
 * The folder dialog: lets the user pick one folder and gives back its local path, or nothing when
 * the dialog is cancelled.
 */
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public interface IShowOpenFolderDialog
{
    Task<Option<string>> Show(string title);
}

public sealed class ShowOpenFolderDialog : IShowOpenFolderDialog
{
    public Task<Option<string>> Show(string title) =>
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            if (Dialogs.Owner?.StorageProvider is not { CanPickFolder: true } storage)
                return default(Option<string>);

            var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title, AllowMultiple = false });

            return folders.Count > 0 && folders[0].TryGetLocalPath() is { } path
                ? Prelude.Some(path)
                : default(Option<string>);
        });
}
