/*
 * Command asking the user to pick programs for the named task; the chosen names reach the success
 * callback, and no failure callback is passed to the base.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace Application.Messages.ProjectTree
{
    public sealed class ShowSelectProgramView : Command<FList<string>>
    {
        public string TaskName { get; }

        public ShowSelectProgramView(string taskName, Func<FList<string>, Task> onSuccess)
            : base(onSuccess, null)
        {
            TaskName = taskName;
        }
    }
}
