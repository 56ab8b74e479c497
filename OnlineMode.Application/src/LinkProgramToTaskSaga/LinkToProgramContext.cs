/*
 * Read-only struct carrying one link request: the task's UId and name, the program instance name,
 * and the CompletionHeader the saga completes on success or failure. Its members are internal to
 * this assembly.
 */
using System;
using AgentModel.Messages;

namespace OnlineMode.Application.LinkProgramToTaskSaga
{
    public readonly struct LinkToProgramContext
    {
        internal Guid TaskComponentUId { get; }

        internal string ProgramInstanceName { get; }

        internal string TaskName { get; }

        internal CompletionHeader Header { get; }

        public LinkToProgramContext(Guid taskComponentUId, string programInstanceName,
            string taskName, CompletionHeader header)
        {
            TaskComponentUId = taskComponentUId;
            ProgramInstanceName = programInstanceName;
            TaskName = taskName;
            Header = header;
        }
    }
}
