/*
 * The confirmation the removal job asks for (ShowConfirmationView): the question, a "do not ask
 * again" box set as the job says, and Yes/No. Closing the window answers No.
 */
using Avalonia.Controls;
using Application.Messages.ProjectTree;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Views.Dialogs;

public sealed class ProjectTreeConfirmationDialog : Window
{
    private readonly CheckBox _notAskAnymore;
    private bool _continueAction;

    public ProjectTreeConfirmationDialog(string message, bool notAskMoreState)
    {
        ProjectTreeDialogs.Prepare(this, ProjectTreeTexts.ConfirmationTitle);

        _notAskAnymore = new CheckBox { Content = ProjectTreeTexts.DoNotAskAgain, IsChecked = notAskMoreState };
        Content = ProjectTreeDialogs.Body(
            ProjectTreeDialogs.Text(message),
            _notAskAnymore,
            ProjectTreeDialogs.ButtonRow(
                ProjectTreeDialogs.Button(ProjectTreeTexts.Yes, () => Answer(true), isDefault: true),
                ProjectTreeDialogs.Button(ProjectTreeTexts.No, () => Answer(false), isCancel: true)));
    }

    public ConfirmationDialogResult Result => new(_continueAction, _notAskAnymore.IsChecked == true);

    private void Answer(bool continueAction)
    {
        _continueAction = continueAction;
        Close();
    }
}
