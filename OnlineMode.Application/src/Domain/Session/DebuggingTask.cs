/*
 * Identifies the task being debugged by its component id, its name and its linked program instance
 * names.
 */
namespace OnlineMode.Application.Domain.Session
{
    using System;
    using System.Collections.Generic;
    using AgentModel;
    using FunctionalProgramming;

    internal sealed class DebuggingTask : ValueObject<DebuggingTask>
    {
        public DebuggingTask(Guid componentUId, string name, FList<string> programInstanceNames)
        {
            ComponentUId = componentUId;
            Name = name;
            ProgramInstanceNames = programInstanceNames;
        }

        public Guid ComponentUId { get; }
        public string Name { get; }
        public FList<string> ProgramInstanceNames { get; }

        /// <summary>
        /// The program instance names are left out, so two tasks with the same id and name but
        /// different program lists compare equal.
        /// </summary>
        protected override IEnumerable<object> GetEqualityAttributes()
        {
            yield return ComponentUId;
            yield return Name;
        }
    }
}
