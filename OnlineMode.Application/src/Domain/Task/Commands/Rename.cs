/*
 * Command carrying a task's new name, which the aggregate rejects if it is blank or whitespace.
 */
namespace OnlineMode.Application.Domain.Task.Commands
{
    using System;
    using AgentModel;

    internal sealed class Rename : AggregateCommand
    {
        internal Rename(String newName)
        {
            this.NewName = newName;
        }

        internal String NewName { get; }
    }
}
