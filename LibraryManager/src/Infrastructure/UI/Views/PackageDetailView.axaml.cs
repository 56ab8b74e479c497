/*
 * Backs the README context menu: opening it enables Copy only when the renderer can copy, and
 * clicking Copy replays Ctrl+C on the renderer.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace LibraryManager.Infrastructure.UI.Views;

public partial class PackageDetailView : UserControl
{
	public PackageDetailView()
	{
		InitializeComponent();
	}

	private void CopyMenuItem_Click(object? sender, RoutedEventArgs e)
	{
		// A synthetic key-down raised on the renderer itself runs its Ctrl+C handling as if typed.
		var args = new KeyEventArgs
		{
			RoutedEvent = KeyDownEvent,
			Source = mdControl,
			Key = Key.C,
			KeyModifiers = KeyModifiers.Control
		};
		mdControl.RaiseEvent(args);
	}

	private void ContextMenu_Opening(object? sender, CancelEventArgs e)
	{
		CopyMenuItem.IsEnabled = mdControl.CanCopy;
	}
}
