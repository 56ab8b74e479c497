/*
 * Internal query message asking for program file paths, given a list of program instance names.
 */
using FunctionalProgramming;

namespace OnlineMode.Application.Messages.ProjectRepository
{
    internal sealed class LoadProgramFilePathsByNames
    {
        public FList<string> ProgramInstanceNames { get; }
        
        public LoadProgramFilePathsByNames(FList<string> programInstanceNames) => 
            ProgramInstanceNames = programInstanceNames;
    }
}
