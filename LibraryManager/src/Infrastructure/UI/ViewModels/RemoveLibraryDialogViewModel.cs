/*
 * The data of the detach confirmation: the library's name and the "don't ask again" choice, which
 * the dialog's checkbox sets.
 */
namespace LibraryManager.Infrastructure.UI.ViewModels;

internal sealed class RemoveLibraryDialogViewModel(string libraryName)
{
    public string LibraryName { get; } = libraryName;

    public bool DontAskAgain { get; set; }
}
