/*
 * Dispatches commands to handlers registered per exact command type and collects domain events for
 * later dispatch. Subclasses call RegisterHandler, and Execute then looks up the handler by
 * command.GetType(). RecordEvent appends to a list that DomainEventHandler.SendAllRecordedEvents
 * sends and then empties through ClearRecordedEvents.
 */
using System;
using System.Collections.Generic;
using FunctionalProgramming;

namespace AgentModel
{
    public abstract class AggregateRoot<TUniqueId> : Entity<TUniqueId>
    {
        private readonly Dictionary<Type, Action<AggregateCommand>> _handlers = new Dictionary<Type, Action<AggregateCommand>>();
        private readonly Dictionary<Type, Func<AggregateCommandWithResult, Result<Unit>>> _withResultHandlers = new Dictionary<Type, Func<AggregateCommandWithResult, Result<Unit>>>();

        private readonly List<DomainEvent> _recordedEvents = new List<DomainEvent>();

        protected AggregateRoot() { }

        public void Execute(AggregateCommand command)
        {
            // The lookup uses the exact runtime type, so a subclass of a registered command finds
            // no handler and throws UnhandledAggregateCommandException.
            if (!_handlers.TryGetValue(command.GetType(), out var handle))
                throw new UnhandledAggregateCommandException(command);

            handle(command);
        }

        public Result<Unit> Execute(AggregateCommandWithResult command)
        {
            if (!_withResultHandlers.TryGetValue(command.GetType(), out var handle))
                throw new UnhandledAggregateCommandException(command);

            return handle(command);
        }

        /// <summary>
        /// Returns the live list, not a copy, so recording an event while a caller enumerates it
        /// makes List throw InvalidOperationException.
        /// </summary>
        public IEnumerable<DomainEvent> GetRecordedEvents()
            => _recordedEvents;

        internal void ClearRecordedEvents()
            => _recordedEvents.Clear();

        public void RecordEvent(DomainEvent ev)
            => _recordedEvents.Add(ev);

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the same command type is registered twice;
        /// the stored lambda casts the command back to TCommand.
        /// </summary>
        protected void RegisterHandler<TCommand>(Action<TCommand> handle) where TCommand : AggregateCommand
            => _handlers.Add(typeof(TCommand), o => handle((TCommand) o));

        protected void RegisterHandler<TCommand>(Func<TCommand, Result<Unit>> handle) where TCommand : AggregateCommandWithResult
            => _withResultHandlers.Add(typeof(TCommand), o => handle((TCommand) o));
    }
}
