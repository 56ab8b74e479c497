/*
 * Carries a task's id, name and program instance names out of TaskAggregate.CreateSnapshot and
 * back into the aggregate's snapshot constructor, which checks the name again.
 */
namespace OnlineMode.Application.Domain.Task
{
    using System;
    using FunctionalProgramming;

    internal sealed class TaskSnapshot
    {
        internal TaskSnapshot(Guid uniqueId, string name, FList<string> programInstanceNames)
        {
            UniqueId = uniqueId;
            Name = name;
            ProgramInstanceNames = programInstanceNames;
        }

        internal Guid UniqueId { get; }
        internal string Name { get; }
        internal FList<string> ProgramInstanceNames { get; }
    }
}
