/*
 * The view of a task tab (TaskView.axaml); its DataContext is the TaskPresenter.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TaskManager.Infrastructure.Details.Views;

public partial class TaskView : UserControl
{
    public TaskView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
