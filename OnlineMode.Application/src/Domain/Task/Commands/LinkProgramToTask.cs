/*
 * Command asking a task to append one program instance name to its list of linked programs.
 */
namespace OnlineMode.Application.Domain.Task.Commands
{
    using AgentModel;

    internal class LinkProgramToTask : AggregateCommand
    {
        public LinkProgramToTask(string programInstanceName)
        {
            this.ProgramInstanceName = programInstanceName;
        }

        public string ProgramInstanceName { get; }
    }
}
