/*
 * One library as a card of the list and as the subject of the detail page. Its metadata is set
 * once; IsInstalled follows attach and detach and drives which button is shown: attach while the
 * library is not attached, detach while it is, except for a standard library, which cannot be
 * detached. Install attaches through the owner; Remove (Uninstall on the card) asks for
 * confirmation first; Select opens the detail page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace LibraryManager.Infrastructure.UI.ViewModels;

internal partial class PackageViewModel(LibraryManagerViewModel owner) : ObservableObject
{
    public string PackageId { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Version { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string Categories { get; init; } = string.Empty;

    public string[]? Tags { get; init; }

    public string? License { get; init; }

    public List<string> Authors { get; init; } = new();

    public string? Repository { get; init; }

    public string? Homepage { get; init; }

    public string? Documentation { get; init; }

    public string? ReadmeContent { get; init; }

    public bool IsStandardLibrary { get; init; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowInstallButton), nameof(ShowRemoveButton), nameof(CanInstall), nameof(CanUninstall))]
    private bool _isInstalled;

    public string AuthorsText => string.Join(", ", Authors);

    public bool ShowInstallButton => !IsInstalled;

    public bool ShowRemoveButton => IsInstalled && !IsStandardLibrary;

    public bool CanInstall => ShowInstallButton;

    public bool CanUninstall => ShowRemoveButton;

    /// <summary>
    /// The card's name for RemoveCommand.
    /// </summary>
    public IAsyncRelayCommand UninstallCommand => RemoveCommand;

    [RelayCommand]
    private Task InstallAsync() => owner.InstallPackageAsync(this);

    [RelayCommand]
    private async Task RemoveAsync()
    {
        if (await owner.ShowRemoveConfirmationAsync(this))
            await owner.RemovePackageAsync(this);
    }

    [RelayCommand]
    private void Select() => owner.ShowPackageDetailsCommand.Execute(this);
}
