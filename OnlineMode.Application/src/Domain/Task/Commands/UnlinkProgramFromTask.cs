/*
 * Command naming one program instance to remove from a task; emptying the list triggers the
 * all-unlinked event.
 */
namespace OnlineMode.Application.Domain.Task.Commands
{
    using System;
    using AgentModel;

    public class UnlinkProgramFromTask: AggregateCommand
    {
        public UnlinkProgramFromTask(String programInstanceName)
        {
            this.ProgramInstanceName = programInstanceName;
        }

        public string ProgramInstanceName { get; }
    }
}
