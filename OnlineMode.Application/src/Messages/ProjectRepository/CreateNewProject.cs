/*
 * Command that creates a project, taking only a success callback and passing null as the failure
 * callback.
 */
using System;
using System.Threading.Tasks;
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Messages.ProjectRepository
{
    public class CreateNewProject : Command<Unit>
    {
        public CreateNewProject(Func<Unit, Task> onSuccess) : base(onSuccess, null)
        {
        }
    }
}
