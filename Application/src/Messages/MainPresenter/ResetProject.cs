/*
 * Asks the main presenter to reset the project, carrying an OnReset callback for the handler.
 */
using System;
using System.Threading.Tasks;

namespace Application.Messages.MainPresenter
{
    public class ResetProject
    {
        public ResetProject(Func<Task> onReset)
        {
            OnReset = onReset;
        }

        public Func<Task> OnReset { get; }
    }
}
