/*
 * The open-project file dialog: lets the user pick one project file (*.galtenix) and gives back
 * its local path, or nothing when the dialog is cancelled.
 */
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public interface IShowOpenFileDialog
{
    Task<Option<string>> Show();
}

public sealed class ShowOpenFileDialog : IShowOpenFileDialog
{
    public Task<Option<string>> Show() =>
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            if (Dialogs.Owner?.StorageProvider is not { CanOpen: true } storage)
                return default(Option<string>);

            var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open project",
                AllowMultiple = false,
                FileTypeFilter =
                [
                    new FilePickerFileType("Galtenix project") { Patterns = ["*.galtenix"] },
                    FilePickerFileTypes.All
                ]
            });

            return files.Count > 0 && files[0].TryGetLocalPath() is { } path
                ? Prelude.Some(path)
                : default(Option<string>);
        });
}
