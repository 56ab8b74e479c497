/*
 * Code of the project tree tool: the context menu of the item under the pointer (built from
 * ProjectTreePresenter.MenuOf), double-click or Enter to open, F2 to rename, Delete to remove,
 * the inline name box (Enter takes the name, Escape gives it up, leaving it takes a good name),
 * and dragging a program onto a task to link it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

public partial class ProjectTreeView : UserControl
{
    /// <summary>
    /// Style class that marks a TextBox as an item's inline name box. FocusNameBox and OnLostFocus
    /// act only on boxes that carry it, so other text boxes in the tree are left alone.
    /// </summary>
    private const string NameBoxClass = "projectTreeName";

    private readonly TreeView _tree;
    /// <summary>
    /// Press state for starting a drag. OnPointerPressed sets it on a left press over a program
    /// item, and a release or the start of a drag clears it. The pressing event is kept because
    /// DoDragDropAsync needs it, and the press point is kept to measure the drag distance.
    /// </summary>
    private ProjectTreeItem? _pressedProgram;
    private PointerPressedEventArgs? _pressedArgs;
    private Point _pressedAt;
    /// <summary>
    /// Program being dragged; it is non-null only while DoDragDropAsync runs. OnDragOver and OnDrop
    /// read it rather than the transferred text.
    /// </summary>
    private ProjectTreeItem? _draggedProgram;

    /// <summary>
    /// These class handlers see every TextBox in the application; FocusNameBox keeps only the name
    /// boxes. Both hooks are needed because a box may be created already visible (Loaded) or shown
    /// later (IsVisible change).
    /// </summary>
    static ProjectTreeView()
    {
        // A name box that appears takes the focus with its text selected.
        Visual.IsVisibleProperty.Changed.AddClassHandler<TextBox>((box, _) => FocusNameBox(box));
        Control.LoadedEvent.AddClassHandler<TextBox>((box, _) => FocusNameBox(box));
    }

    public ProjectTreeView()
    {
        AvaloniaXamlLoader.Load(this);
        _tree = this.FindControl<TreeView>("Tree")!;

        // Tunnel routing runs this before the focused TextBox or TreeViewItem handles the key.
        _tree.AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
        _tree.AddHandler(LostFocusEvent, OnLostFocus, RoutingStrategies.Bubble);
        // handledEventsToo: an item with children handles the double-tap itself (expands or collapses).
        _tree.AddHandler(DoubleTappedEvent, OnDoubleTapped, RoutingStrategies.Bubble, handledEventsToo: true);
        _tree.AddHandler(ContextRequestedEvent, OnContextRequested, RoutingStrategies.Bubble);
        // Tunnel routing sees the press before the item under the pointer handles it for
        // selection.
        _tree.AddHandler(PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        _tree.AddHandler(PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel);
        _tree.AddHandler(PointerReleasedEvent, (_, _) => _pressedProgram = null, RoutingStrategies.Tunnel);
        _tree.AddHandler(DragDrop.DragOverEvent, OnDragOver);
        _tree.AddHandler(DragDrop.DropEvent, OnDrop);
    }

    private ProjectTreePresenter? TreePresenter => DataContext as ProjectTreePresenter;

    /// <summary>
    /// Walks up from the event source to the enclosing TreeViewItem and returns its data. The
    /// result is null when the source is not a Visual, lies outside any item, or the item's data is
    /// not a ProjectTreeItem.
    /// </summary>
    private static ProjectTreeItem? ItemOf(object? source) =>
        (source as Visual)?.FindAncestorOfType<TreeViewItem>(includeSelf: true)?.DataContext as ProjectTreeItem;

    private static void FocusNameBox(TextBox box)
    {
        if (!box.Classes.Contains(NameBoxClass) || !box.IsVisible || box.DataContext is not ProjectTreeItem { IsEditing: true })
            return;

        // Posting defers focus and selection until the current handler has returned.
        Dispatcher.UIThread.Post(() =>
        {
            box.Focus();
            box.SelectAll();
        });
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (TreePresenter is not { } presenter)
            return;

        // While a name box is editing, only Enter and Escape are consumed. Every other key returns
        // unhandled, so the box still gets the typing.
        if (e.Source is TextBox { DataContext: ProjectTreeItem { IsEditing: true } editing })
        {
            if (e.Key == Key.Enter)
                presenter.CommitEdit(editing);
            else if (e.Key == Key.Escape)
                presenter.CancelEdit(editing);
            else
                return;
            e.Handled = true;
            return;
        }

        // With no selected item, or one being edited, keys pass through. Unlisted keys also return
        // unhandled, so arrow keys keep reaching the TreeView.
        if (presenter.SelectedItem is not { IsEditing: false } item)
            return;

        switch (e.Key)
        {
            case Key.Enter:
                presenter.Open(item);
                break;
            case Key.F2:
                presenter.BeginRename(item);
                break;
            case Key.Delete:
                presenter.Remove(item);
                break;
            default:
                return;
        }

        e.Handled = true;
    }

    private void OnLostFocus(object? sender, RoutedEventArgs e)
    {
        if (e.Source is TextBox { DataContext: ProjectTreeItem { IsEditing: true } editing } box && box.Classes.Contains(NameBoxClass))
            TreePresenter?.CommitOrCancelEdit(editing);
    }

    private void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        // A double-tap inside a name box is left to the box, for example to select a word.
        if (e.Source is TextBox || ItemOf(e.Source) is not { IsEditing: false } item)
            return;

        TreePresenter?.Open(item);
        e.Handled = true;
    }

    private void OnContextRequested(object? sender, ContextRequestedEventArgs e)
    {
        if (e.Source is TextBox || TreePresenter is not { } presenter || ItemOf(e.Source) is not { } item)
            return;

        // Marked handled before the empty check, so an item with no entries shows no menu at all.
        e.Handled = true;
        var entries = presenter.MenuOf(item);
        if (entries.Count == 0)
            return;

        // The clicked row is selected first, so the highlighted row matches the menu.
        presenter.SelectedItem = item;
        var menu = new ContextMenu { ItemsSource = entries.Select(MenuItemOf).ToList() };
        // The menu opens at the clicked row, or at the tree if no row is found.
        menu.Open((e.Source as Visual)?.FindAncestorOfType<TreeViewItem>(includeSelf: true) ?? (Control)_tree);
    }

    private static MenuItem MenuItemOf(ProjectTreeMenuEntry entry)
    {
        // Builds the menu recursively. The gesture text only shows as a hint in the menu. An entry
        // with children gets a submenu and never wires its Action.
        var menuItem = new MenuItem { Header = entry.Header, InputGesture = entry.Gesture is null ? null : KeyGesture.Parse(entry.Gesture) };
        if (entry.Children.Count > 0)
            menuItem.ItemsSource = entry.Children.Select(MenuItemOf).ToList();
        else if (entry.Action is { } action)
            menuItem.Click += (_, _) => action();
        return menuItem;
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        _pressedProgram = null;
        // Every press clears the previous state. Only a left press on a program that is neither
        // pending nor being edited arms a drag.
        if (e.Source is TextBox || !e.GetCurrentPoint(_tree).Properties.IsLeftButtonPressed)
            return;

        if (ItemOf(e.Source) is { Kind: ProjectTreeItem.ProgramKind, IsPending: false, IsEditing: false } program)
        {
            _pressedProgram = program;
            _pressedArgs = e;
            _pressedAt = e.GetPosition(_tree);
        }
    }

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_pressedProgram is not { } program || _pressedArgs is not { } pressedArgs)
            return;

        // The drag starts once either axis moves 4 or more. A move of (3,3) stays a click; a move
        // of (5,0) starts a drag.
        var delta = e.GetPosition(_tree) - _pressedAt;
        if (Math.Abs(delta.X) < 4 && Math.Abs(delta.Y) < 4)
            return;

        // Cleared first, so moves that arrive while the drag is awaited cannot start a second
        // drag.
        _pressedProgram = null;
        _draggedProgram = program;
        try
        {
            var data = new DataTransfer();
            // The name goes out as text for other drop targets; drops inside this tree use
            // _draggedProgram instead.
            data.Add(DataTransferItem.CreateText(program.Name));
            await DragDrop.DoDragDropAsync(pressedArgs, data, DragDropEffects.Link);
        }
        finally
        {
            // Cleared even when the drag throws, so later drags over the tree are not mistaken for
            // this program.
            _draggedProgram = null;
        }
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Link is offered only when a program drag is under way and the presenter accepts the item
        // under the pointer; otherwise the drop is refused.
        e.DragEffects = _draggedProgram is { } program && ItemOf(e.Source) is { } task && TreePresenter?.CanLink(program, task) == true
            ? DragDropEffects.Link
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        if (_draggedProgram is { } program && ItemOf(e.Source) is { } task)
            TreePresenter?.LinkByDragAndDrop(program, task);
        e.Handled = true;
    }
}
