/*
 * The select-programs view of the link job (ShowSelectProgramView): the programs that can still
 * be linked to the task, each with a box to tick; OK hands back the ticked names in list order,
 * Cancel (or closing the window) none.
 */
using Avalonia.Controls;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Views.Dialogs;

public sealed class ProjectTreeSelectProgramsDialog : Window
{
    private readonly List<CheckBox> _programs;

    public ProjectTreeSelectProgramsDialog(string taskName, IReadOnlyList<string> programs)
    {
        ProjectTreeDialogs.Prepare(this, string.Format(ProjectTreeTexts.SelectProgramsTitle, taskName));

        _programs = programs.Select(program => new CheckBox { Content = program, Tag = program }).ToList();
        var list = new StackPanel { Spacing = 4 };
        list.Children.AddRange(_programs);

        var ok = ProjectTreeDialogs.Button(ProjectTreeTexts.Ok, Accept, isDefault: true);
        ok.IsEnabled = false;
        foreach (var program in _programs)
            program.IsCheckedChanged += (_, _) => ok.IsEnabled = _programs.Any(box => box.IsChecked == true);

        Content = ProjectTreeDialogs.Body(
            ProjectTreeDialogs.Text(programs.Count == 0 ? ProjectTreeTexts.NoProgramsToLink : ProjectTreeTexts.SelectProgramsHint),
            new ScrollViewer { Content = list, MaxHeight = 360 },
            ProjectTreeDialogs.ButtonRow(ok, ProjectTreeDialogs.Button(ProjectTreeTexts.Cancel, Close, isCancel: true)));
    }

    public IReadOnlyList<string> Result { get; private set; } = [];

    private void Accept()
    {
        Result = _programs.Where(box => box.IsChecked == true).Select(box => (string)box.Tag!).ToList();
        Close();
    }
}
