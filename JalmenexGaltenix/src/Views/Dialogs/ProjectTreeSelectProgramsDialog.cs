/*
 * The select-programs view of the link job (ShowSelectProgramView): the programs that can still
 * be linked to the task, each with a box to tick; OK hands back the ticked names in list order,
 * Cancel (or closing the window) none.
 */
using Avalonia;
using Avalonia.Controls;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

public sealed class ProjectTreeSelectProgramsDialog : DialogWindow<IReadOnlyList<string>>
{
    public ProjectTreeSelectProgramsDialog(string taskName, IReadOnlyList<string> programs)
        : base(string.Format(ProjectTreeTexts.SelectProgramsTitle, taskName), [])
    {
        var boxes = programs.Select(program => new CheckBox { Content = program }).ToList();
        var list = new StackPanel { Spacing = 4, Margin = new Thickness(0, 8, 0, 0) };
        list.Children.AddRange(boxes);

        var ok = DialogButton(ProjectTreeTexts.Ok,
            () => CloseWith(boxes.Where(box => box.IsChecked == true).Select(box => (string)box.Content!).ToList()), isDefault: true);
        ok.IsEnabled = false;
        foreach (var box in boxes)
            box.IsCheckedChanged += (_, _) => ok.IsEnabled = boxes.Any(candidate => candidate.IsChecked == true);

        var body = new StackPanel { Margin = new Thickness(16) };
        body.Children.Add(Text(programs.Count == 0 ? ProjectTreeTexts.NoProgramsToLink : ProjectTreeTexts.SelectProgramsHint));
        body.Children.Add(new ScrollViewer { Content = list, MaxHeight = 360 });
        body.Children.Add(ButtonRow(ok, DialogButton(ProjectTreeTexts.Cancel, () => CloseWith([]), isCancel: true)));
        Content = body;
    }
}
