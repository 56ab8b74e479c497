/*
 * The project tree's message box (ShowMessageView): the message with an info or warning mark,
 * under its header as the title, and the buttons MessageData names; every button closes it.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Application.Messages;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Views.Dialogs;

public sealed class ProjectTreeMessageDialog : Window
{
    public ProjectTreeMessageDialog(MessageData message)
    {
        ProjectTreeDialogs.Prepare(this, message.Header ?? ProjectTreeTexts.MessageTitle);

        var isWarning = message.Image == MessageBoxImages.Warning;
        var mark = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new global::Avalonia.CornerRadius(14),
            Background = isWarning ? Brushes.DarkGoldenrod : Brushes.SteelBlue,
            VerticalAlignment = VerticalAlignment.Top,
            Child = new TextBlock
            {
                Text = isWarning ? "!" : "i",
                Foreground = Brushes.White,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        content.Children.Add(mark);
        content.Children.Add(ProjectTreeDialogs.Text(message.Content));

        var buttons = message.Buttons switch
        {
            MessageBoxButtons.YesNo =>
                new[] { ProjectTreeDialogs.Button(ProjectTreeTexts.Yes, Close, isDefault: true), ProjectTreeDialogs.Button(ProjectTreeTexts.No, Close, isCancel: true) },
            MessageBoxButtons.YesNoCancel =>
                new[]
                {
                    ProjectTreeDialogs.Button(ProjectTreeTexts.Yes, Close, isDefault: true), ProjectTreeDialogs.Button(ProjectTreeTexts.No, Close),
                    ProjectTreeDialogs.Button(ProjectTreeTexts.Cancel, Close, isCancel: true)
                },
            _ => new[] { ProjectTreeDialogs.Button(ProjectTreeTexts.Ok, Close, isDefault: true, isCancel: true) }
        };

        Content = ProjectTreeDialogs.Body(content, ProjectTreeDialogs.ButtonRow(buttons));
    }
}
