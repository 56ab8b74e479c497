/*
 * The view of the task-manager tab (TaskManagerView.axaml); its DataContext is the
 * TaskManagerPresenter.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TaskManager.Infrastructure.Details.Views;

public partial class TaskManagerView : UserControl
{
    public TaskManagerView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
