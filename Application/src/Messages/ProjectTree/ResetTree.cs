/*
 * Asks the project tree to reset, carrying an OnReset callback for the handler to invoke.
 */
using System;
using System.Threading.Tasks;

namespace Application.Messages.ProjectTree
{
    public class ResetTree
    {
        public ResetTree(Func<Task> onReset)
        {
            OnReset = onReset;
        }

        public Func<Task> OnReset { get; }
    }
}
