/*
 * Keeps controller tasks as snapshots in a dictionary keyed by unique id, and answers create,
 * remove, reset, update and load-by-name messages that the constructor registers with the base
 * repository agent. Commands report back through their OnSuccess or OnFailure callbacks, while a
 * name lookup returns an option. Each update or load rebuilds a new TaskAggregate from the stored
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FunctionalProgramming;
using AgentModel;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.TaskRepository;
using AgentModel.Contract;

namespace OnlineMode.Application.DAL;

internal class TaskRepository
   : RepositoryAgent<TaskAggregate, Guid>
{
   private readonly IAgent<Exception> _errorHandler;
   /// <summary>
   /// Sole state of the repository, written only by the handlers below.
   /// </summary>
   private readonly Dictionary<Guid, TaskSnapshot> _tasks = new();

   public TaskRepository(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
      : base(errorHandler, logAgent)
   {
      _errorHandler = errorHandler;
      RegisterHandler<CreateTask>(Handle);
      RegisterHandler<RemoveTask>(Handle);
      RegisterHandler<ResetRepository>(Handle);
      RegisterHandler<UpdateTask>(Handle);
      RegisterAskHandler<LoadTaskByName, Option<TaskAggregate>>(Handle);
   }

   /// <summary>
   /// TryAdd keeps the existing snapshot when the id is already present, yet OnSuccess is still
   /// called.
   /// </summary>
   private Task Handle(CreateTask command) =>
      Task.CompletedTask
         .Then(() => (command.Task.UniqueId, snapshot: command.Task.CreateSnapshot()))
         .Then(tuple => _tasks.TryAdd(tuple.UniqueId, tuple.snapshot))
         .Then(() => command.OnSuccess(Unit.Default));

   /// <summary>
   /// An unknown id leads to OnFailure, not an exception.
   /// </summary>
   private Task Handle(RemoveTask command) =>
      _tasks.Remove(command.TaskComponentUId)
         ? command.OnSuccess(Unit.Default)
         : command.OnFailure();

   private Task Handle(ResetRepository command) =>
      Task.CompletedTask
         .Then(() =>
               {
                  _tasks.Clear();
               }
         )
         .Then(() => command.OnSuccess(Unit.Default));

   /// <summary>
   /// The new snapshot is stored only after command.Update returns, so if Update throws the old
   /// snapshot remains. Any exception in these steps goes to the error handler first, then
   /// OnFailure runs. An unknown id fails without calling the error handler.
   /// </summary>
   private Task Handle(UpdateTask command) =>
      _tasks.GetValueOrNone(command.TaskUId)
         .Match(
            snapshot => Prelude
               .TryCatch(() =>
                         Prelude.Some(new TaskAggregate(snapshot))
                            .Tap(taskAggregate => command.Update(taskAggregate))
                            .Tap(taskAggregate => _tasks[command.TaskUId] = taskAggregate.CreateSnapshot())
                            .Tap(taskAggregate => command.Handler.AsOption()
                                                                 .Tap(handler => handler.SendAllRecordedEvents(taskAggregate)))
               )
               .Match(_ => command.OnSuccess(Unit.Default),
                      exception => _errorHandler.Send(exception)
                         .Then(() => command.OnFailure())
               ),
            () => command.OnFailure()
         );

   /// <summary>
   /// Matching is ordinal and case-sensitive. SingleOrDefault throws if two stored snapshots share
   /// the name.
   /// </summary>
   private Option<TaskAggregate> Handle(LoadTaskByName command) =>
      _tasks.Values
         .SingleOrDefault(snapshot => string.Equals(snapshot.Name, command.TaskName, StringComparison.Ordinal))
         .AsOption()
         .Map(snapshot => new TaskAggregate(snapshot));
}
