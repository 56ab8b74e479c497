/*
 * Models a task as an aggregate that owns a name and an ordered list of linked program instance
 * names. The list changes only through the Rename, LinkProgramToTask and UnlinkProgramFromTask
 * commands registered with the base aggregate root. Both constructors check the name and register
 * the handlers, so a fresh instance and one rebuilt from a TaskSnapshot behave alike.
 * CreateSnapshot hands the current state back out.
 */
namespace OnlineMode.Application.Domain.Task
{
    using System;
    using AgentModel;
    using FunctionalProgramming;
    using OnlineMode.Application.Domain.Events;
    using OnlineMode.Application.Domain.Task.Commands;

    public sealed class TaskAggregate : AggregateRoot<Guid>
    {
        internal TaskAggregate(Guid uniqueId, String name, FList<String> programInstanceNames)
        {
            EnforceNameInvariant(name);
            this.UniqueId = uniqueId;
            this.Name = name;
            this.ProgramInstanceNames = programInstanceNames;
            RegisterCommands();
        }


        /// <summary>
        /// Rebuilds the aggregate from a snapshot and checks the name again, so a snapshot with a
        /// blank name is rejected here too.
        /// </summary>
        internal TaskAggregate(TaskSnapshot snapshot)
        {
            EnforceNameInvariant(snapshot.Name);
            this.UniqueId = snapshot.UniqueId;
            this.Name = snapshot.Name;
            this.ProgramInstanceNames = snapshot.ProgramInstanceNames;
            RegisterCommands();
        }

        public override Guid UniqueId { get; }

        internal String Name { get; private set; }

        internal FList<String> ProgramInstanceNames { get; private set; }

        internal TaskSnapshot CreateSnapshot()
        {
            return new TaskSnapshot(this.UniqueId, this.Name, this.ProgramInstanceNames);
        }

        private void RegisterCommands()
        {
            base.RegisterHandler<Rename>(Handle);
            base.RegisterHandler<LinkProgramToTask>(Handle);
            base.RegisterHandler<UnlinkProgramFromTask>(Handle);
        }

        private static void EnforceNameInvariant(string name)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new InvalidOperationException();
            }
        }

        private void Handle(Rename command)
        {
            // The name check runs before the assignment, so a blank or whitespace-only new name
            // throws and the old name stays in place.
            Prelude.Some()
                .Tap(_ => EnforceNameInvariant(command.NewName))
                .Tap(_ => this.Name = command.NewName);
        }

        private void Handle(LinkProgramToTask command)
        {
            this.ProgramInstanceNames = this.ProgramInstanceNames.AddLast(command.ProgramInstanceName);
        }

        private void Handle(UnlinkProgramFromTask command)
        {
            // The event is recorded only when the list ends up empty. For example, removing B from
            // [A, B] leaves [A] and records no event, and then removing A leaves [] and records
            // the event.
            var programInstanceNames = this.ProgramInstanceNames = this.ProgramInstanceNames.Remove(command.ProgramInstanceName);
            Prelude.Some(programInstanceNames)
                .Where(names => names.IsEmpty)
                .Tap(_ => RecordEvent(new AllProgramUnlinkedFromTask(UniqueId)));
        }
    }
}
