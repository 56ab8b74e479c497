/*
 * Asks for a confirmation dialog that shows a message and sets the initial state of a
 * do-not-ask-again option. When the dialog closes, OnClosed receives a ConfirmationDialogResult.
 * That result holds two flags: whether to continue the action and whether the user no longer wants
 * to be asked.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;

namespace Application.Messages.ProjectTree
{
    public sealed class ShowConfirmationView
    {
        public ShowConfirmationView(string message, bool notAskMoreState, Func<ConfirmationDialogResult, Task> onClosed)
        {
            Message = message;
            NotAskMoreState = notAskMoreState;
            OnClosed = onClosed;
        }

        public string Message { get; }

        public bool NotAskMoreState { get; }

        public Func<ConfirmationDialogResult, Task> OnClosed { get; }
    }

    public sealed class ConfirmationDialogResult
    {
        public ConfirmationDialogResult(bool continueAction, bool notAskAnymore)
        {
            ContinueAction = continueAction;
            NotAskAnymore = notAskAnymore;
        }

        public bool ContinueAction { get; }

        public bool NotAskAnymore { get; }
    }
}
