/*
 * Drives the library manager window. LibraryManagerViewModel loads a snapshot of connected and all
 * libraries from the library service, maps each entry to a PackageViewModel, and exposes the list
 * for the current tab along with flags for the count, empty and error states. CurrentContent
 * switches between this view model and a PackageDetailViewModel built for the opened library. The
 * detail model sends install, remove and back actions to the package and main view models.
 * Connecting or disconnecting returns a fresh snapshot that replaces both lists, and session
 * storage remembers whether to skip the removal confirmation.
 */
using LibraryManager.Application.Models;
using LibraryManager.Application.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using LiveMarkdown.Avalonia;
using LibraryManager.Infrastructure.UI.Services;
using System.Linq;
using Avalonia.Controls;
using System.ComponentModel;
using LibraryManager.Properties;
using Avalonia.Controls.ApplicationLifetimes;
using LibraryManager.Infrastructure.UI.Views.Dialogs;
using System.Diagnostics;

namespace LibraryManager.Infrastructure.UI.ViewModels;

internal partial class LibraryManagerViewModel : ObservableObject
{
	/// <summary>
	/// Read and written only in ShowRemoveConfirmationAsync, where it holds the dialog's "don't ask
	/// again" choice.
	/// </summary>
	private const string RemoveLibraryConfirmationKey = "RemoveLibraryConfirmation"; // Кэш диалога повторного подтверждения
	private readonly ILibraryManagerService _libraryService;
	private readonly ISessionStorageService _sessionStorageService;
	private readonly INotificationService _notificationService;
	/// <summary>
	/// Each new LoadDataAsync cancels the token it handed to the previous service call before
	/// starting its own.
	/// </summary>
	private CancellationTokenSource? _loadingCancellation;

	[ObservableProperty]
	private string _searchText = string.Empty;

	[ObservableProperty]
	private bool _isMyLibrariesActive = true;

	/// <summary>
	/// Holds either this instance, for the list view, or a PackageDetailViewModel for an opened
	/// library.
	/// </summary>
	[ObservableProperty]
	private object _currentContent;

	[ObservableProperty]
	private bool _isLoading = true;

	/// <summary>
	/// On the connected tab this flag hides the empty state and shows the error panel. On the
	/// catalogue tab an empty list still shows the empty state even when the flag is set.
	/// </summary>
	[ObservableProperty]
	private bool _hasError = false;

	// Коллекция подключенных библиотек
	public ObservableCollection<PackageViewModel> ConnectedPackages { get; } = new ObservableCollection<PackageViewModel>();

	// Коллекция для всех библиотек (подключенных и неподключенных)
	public ObservableCollection<PackageViewModel> AllPackages { get; } = new ObservableCollection<PackageViewModel>();

	// Текущий активный список для отображения
	public ObservableCollection<PackageViewModel> ActivePackages =>
		IsMyLibrariesActive ? ConnectedPackages : AllPackages;

	// Свойство для текста с количеством
	public string LibraryCountText => $"Библиотек: {ActivePackages.Count}";

	// Оба состояния показывают количество
	public bool ShowLibraryCount => !IsLoading;

	// Пустое состояние для обоих списков
	public bool ShowNoConnectedPackages =>
		(!IsLoading && IsMyLibrariesActive && !HasError && !ActivePackages.Any()) ||
		(!IsLoading && !IsMyLibrariesActive && !ActivePackages.Any());

	// Для состояния "МОИ БИБЛИОТЕКИ" - ошибка
	public bool ShowError => !IsLoading && HasError && IsMyLibrariesActive;


	// Обработчик изменения состояния
	partial void OnIsMyLibrariesActiveChanged(bool value)
	{
		// The derived properties have no setters, so switching tabs must re-raise every one that
		// reads IsMyLibrariesActive, or bindings keep showing the old list and count.
		OnPropertyChanged(nameof(ActivePackages));
		OnPropertyChanged(nameof(LibraryCountText));
		OnPropertyChanged(nameof(ShowLibraryCount));
		OnPropertyChanged(nameof(ShowNoConnectedPackages));
		OnPropertyChanged(nameof(ShowError));
	}

	partial void OnIsLoadingChanged(bool value)
	{
		// LibraryCountText is not raised here because it depends only on the active list, not on
		// the loading flag.
		OnPropertyChanged(nameof(ShowLibraryCount));
		OnPropertyChanged(nameof(ShowNoConnectedPackages));
		OnPropertyChanged(nameof(ShowError));
	}

	public LibraryManagerViewModel(ILibraryManagerService libraryService, ISessionStorageService sessionStorageService, INotificationService notificationService)
	{
		_libraryService = libraryService;
		_sessionStorageService = sessionStorageService;
		_notificationService = notificationService;
		// Assigning the backing field sets the starting view without raising a change
		// notification.
		_currentContent = this; // Основной контент как начальный

		// Запускаем единую загрузку состояния библиотек при открытии окна.
		LoadDataAsync();
	}

	[RelayCommand]
	private void ShowMyLibraries() => IsMyLibrariesActive = true;

	[RelayCommand]
	private void ShowStore() => IsMyLibrariesActive = false;

	/// <summary>
	/// Refresh reuses the load path, so it also cancels any load still running.
	/// </summary>
	[RelayCommand]
	private async Task RefreshAsync() => await LoadDataAsync();

	[RelayCommand]
	private void ShowSort() { }  // Заглушка для сортировки

	[RelayCommand]
	private void ShowFilter() { }  // Заглушка для фильтрации

	[RelayCommand]
	private void ShowPackageDetails(PackageViewModel package)
	{
		// Просто переключаем контент на детальный просмотр
		CurrentContent = new PackageDetailViewModel(package, this);
	}

	[RelayCommand]
	private void NavigateBack()
	{
		// Возвращаемся к основному контенту
		CurrentContent = this;
	}

	private async Task LoadDataAsync()
	{
		_loadingCancellation?.Cancel();
		_loadingCancellation = new CancellationTokenSource();
		var token = _loadingCancellation.Token;

		IsLoading = true;
		HasError = false;

		try
		{
			var result = await _libraryService.LoadLibraryStateAsync(token);

			// When the state load fails, the full catalogue is still fetched so the store tab has
			// content. The connected list is emptied, and clearError: false keeps HasError set.
			if (!result.IsSuccess)
			{
				HasError = true;

				var allLibraries = await _libraryService.GetAllLibrariesAsync(token);
				ApplyLibraryStateSnapshot(new LibraryStateSnapshot
				{
					AllLibraries = allLibraries,
					ConnectedLibraries = new List<LibraryPackage>()
				}, clearError: false);
				return;
			}

			ApplyLibraryStateSnapshot(result.Data);
		}
		catch (Exception)
		{
			// An exception from either service call sets the error flag and leaves both lists as
			// they were.
			if (!token.IsCancellationRequested) HasError = true;
		}
		finally
		{
			if (!token.IsCancellationRequested) IsLoading = false;
			// HasError has no change handler, so these two flags are raised here to reflect any
			// error set above.
			OnPropertyChanged(nameof(ShowNoConnectedPackages));
			OnPropertyChanged(nameof(ShowError));
		}
	}

	private PackageViewModel MapToViewModel(LibraryPackage library)
	{
		// The name serves as both id and name. A null version or description becomes an empty
		// string. Categories are joined with ", ", so ["ui", "net"] gives "ui, net" and an empty
		// list gives "", which makes HasCategories false. No keywords gives null Tags, which
		// HasTags treats as no tags.
		var viewModel = new PackageViewModel(this)
		{
			PackageId = library.Name,
			Name = library.Name,
			Version = library.Version ?? string.Empty,
			Description = library.Description ?? string.Empty,
			Categories = string.Join(", ", library.Categories),
			Tags = library.Keywords.Count > 0 ? library.Keywords.ToArray() : null,
			IsInstalled = library.IsConnected,
			License = library.License,
			Authors = library.Authors,
			Repository = library.Repository,
			Homepage = library.Homepage,
			Documentation = library.Documentation,
			ReadmeContent = library.ReadmeContent,
			IsStandardLibrary = library.IsStandardLibrary
		};

		return viewModel;
	}

	/// <summary>
	/// Returns true at once when the stored choice is set, and false without a dialog when there is
	/// no desktop main window. Otherwise it returns true only when the dialog closes with true.
	/// </summary>
	public async Task<bool> ShowRemoveConfirmationAsync(PackageViewModel package)
	{
		if (_sessionStorageService.GetAsBool(Guid.Empty, RemoveLibraryConfirmationKey)) {
			return true;
		}

		var dialogViewModel = new RemoveLibraryDialogViewModel(package.Name);
		var dialog = new RemoveLibraryDialog {
			DataContext = dialogViewModel
		};

		// ShowDialog needs an owner window, which only a classic desktop lifetime provides here.
		if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner }) {
			return false;
		}

		var result = await dialog.ShowDialog<bool?>(owner);
		// The checkbox value is stored whatever the dialog result, so ticking it and then
		// cancelling still skips the dialog next time.
		_sessionStorageService.Store(Guid.Empty, RemoveLibraryConfirmationKey, dialogViewModel.DontAskAgain);
		return result == true;
	}

	public async Task<bool> InstallPackageAsync(PackageViewModel package)
	{
		var result = await _libraryService.AttachLibraryAsync(package.Name);

		// On failure the lists stay untouched and only an error notification is shown.
		if (!result.IsSuccess)
		{
			_notificationService.ShowError(NotificationResources.LibraryAttachedErrorTitle, NotificationResources.ErrorHintMessage);
			return false;
		}

		package.IsInstalled = true;
		// Rebuilding creates new PackageViewModel objects. The flag set just above is what keeps
		// an open detail page, which still holds the passed package, in step.
		ApplyLibraryStateSnapshot(result.Data);
		_notificationService.ShowSuccess(string.Format(NotificationResources.LibraryAttachedTitle, package.Name));
		return true;
	}

	public async Task<bool> RemovePackageAsync(PackageViewModel package)
	{
		var result = await _libraryService.DetachLibraryAsync(package.Name);

		if (!result.IsSuccess)
		{
			_notificationService.ShowError(NotificationResources.LibraryDetachedErrorTitle, NotificationResources.ErrorHintMessage);
			return false;
		}

		package.IsInstalled = false;
		ApplyLibraryStateSnapshot(result.Data);
		_notificationService.ShowSuccess(string.Format(NotificationResources.LibraryDetachedTitle, package.Name));
		return true;
	}

	/// <summary>
	/// Load failure passes clearError: false so that the error set before the call survives the
	/// rebuild.
	/// </summary>
	private void ApplyLibraryStateSnapshot(LibraryStateSnapshot snapshot, bool clearError = true)
	{
		if (clearError)
		{
			HasError = false;
		}

		ConnectedPackages.Clear();
		foreach (var connectedLibrary in snapshot.ConnectedLibraries)
		{
			ConnectedPackages.Add(MapToViewModel(connectedLibrary));
		}

		AllPackages.Clear();
		foreach (var library in snapshot.AllLibraries)
		{
			AllPackages.Add(MapToViewModel(library));
		}

		// ActivePackages returns the same collection objects, but the count text and empty-state
		// flag read Count, so they need explicit notifications after refilling.
		OnPropertyChanged(nameof(ActivePackages));
		OnPropertyChanged(nameof(LibraryCountText));
		OnPropertyChanged(nameof(ShowLibraryCount));
		OnPropertyChanged(nameof(ShowNoConnectedPackages));
		OnPropertyChanged(nameof(ShowError));
	}
}

internal partial class PackageDetailViewModel : ObservableObject
{
    private readonly LibraryManagerViewModel _mainViewModel;
    private readonly PackageViewModel _packageViewModel;

    [ObservableProperty]
    private int _selectedTab = 0;

    public PackageViewModel Package => _packageViewModel;

	/// <summary>
	/// Stays null when the package has no readme text. HasReadme checks the same source, so the
	/// view can use it to avoid showing an empty readme.
	/// </summary>
	public ObservableStringBuilder ReadmeContent { get; }

	public PackageDetailViewModel(PackageViewModel packageViewModel, LibraryManagerViewModel mainViewModel)
	{
		_packageViewModel = packageViewModel;
		_mainViewModel = mainViewModel;

		// Lets the detail page's own button flags follow the package when its install state
		// changes.
		_packageViewModel.PropertyChanged += OnPackagePropertyChanged; 
        // Инициализируем ReadmeContent если есть
        if (!string.IsNullOrEmpty(packageViewModel.ReadmeContent))
        {
            ReadmeContent = new ObservableStringBuilder();
            ReadmeContent.Append(packageViewModel.ReadmeContent);
        }
    }

    private void OnPackagePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Any of these three changes may flip the button visibility, so both wrapped flags are
		// re-raised together.
		if (e.PropertyName == nameof(PackageViewModel.ShowInstallButton) ||
			e.PropertyName == nameof(PackageViewModel.ShowRemoveButton) ||
			e.PropertyName == nameof(PackageViewModel.IsInstalled))
		{
			OnPropertyChanged(nameof(ShowInstallButton));
			OnPropertyChanged(nameof(ShowRemoveButton));
		}
	}

	public bool HasCategories => !string.IsNullOrEmpty(Package.Categories);

    /// <summary>
    /// The null check matters because MapToViewModel leaves Tags null when there are no keywords.
    /// </summary>
    public bool HasTags => Package.Tags?.Any() == true;

    public bool HasReadme => !string.IsNullOrEmpty(_packageViewModel.ReadmeContent);
	public bool HasDescription => !string.IsNullOrEmpty(_packageViewModel.Description);
	public bool HasAuthors => !string.IsNullOrEmpty(_packageViewModel.AuthorsText);
	public bool HasLicense => !string.IsNullOrEmpty(_packageViewModel.License);
	public bool HasDocumentation => !string.IsNullOrEmpty(_packageViewModel.Documentation);
	public bool HasHomepage => !string.IsNullOrEmpty(_packageViewModel.Homepage);
	public bool HasRepository => !string.IsNullOrEmpty(_packageViewModel.Repository);

	public bool ShowInstallButton => _packageViewModel.ShowInstallButton;
	public bool ShowRemoveButton => _packageViewModel.ShowRemoveButton;

	[RelayCommand]
	private async Task InstallAsync()
	{
		// Delegates to the package's own command, so the detail page follows the same install path
		// as the list item.
		await _packageViewModel.InstallCommand.ExecuteAsync(null);
	}

	[RelayCommand]
	private async Task RemoveAsync()
	{
		await _packageViewModel.RemoveCommand.ExecuteAsync(null);
	}

	/// <summary>
	/// Delegates to the main view model, which sets CurrentContent back to itself.
	/// </summary>
	[RelayCommand]
	private void NavigateBack()
	{
		// Вызываем команду главного VM
		_packageViewModel.PropertyChanged -= OnPackagePropertyChanged;
		_mainViewModel.NavigateBackCommand.Execute(null);
	}

	[RelayCommand]
	private void OpenDocumentation() => OpenUrl(_packageViewModel.Documentation);

	[RelayCommand]
	private void OpenHomepage() => OpenUrl(_packageViewModel.Homepage);

	[RelayCommand]
	private void OpenRepository() => OpenUrl(_packageViewModel.Repository);

	private static void OpenUrl(string? url)
	{
		if (string.IsNullOrEmpty(url)) return;
		if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
			(uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
		{
			return;
		}
		try
		{
			// UseShellExecute hands the address to the system's default handler instead of
			// treating it as an executable path.
			Process.Start(new ProcessStartInfo
			{
				FileName = uri.AbsoluteUri,
				UseShellExecute = true
			});
		}
		catch
		{
			// Игнорируем ошибки открытия браузера
		}
	}
}
