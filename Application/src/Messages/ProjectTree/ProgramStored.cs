/*
 * Domain event raised with the source code of a program that has been stored.
 */
using AgentModel;

namespace Application.Messages.ProjectTree
{
    public class ProgramStored : DomainEvent
    {
        public ProgramStored(string sourceCode)
        {
            SourceCode = sourceCode;
        }

        public string SourceCode { get; }
    }
}
