/*
 * F2 AgentModel, the domain side: an aggregate executes a command, records an event, and its
 * handler delivers the event to the one registered for it; the event store keeps snapshots by
 * stream. Then the rules: a command is found by its exact type, a handler chain fires only on
 * the exact event type (transactional handlers inline, the others on the agent), a handler's
 * failure goes to the error agent, and the event store refuses an append to a stream not
 * created or a stream created twice.
 */
using System.Collections.Concurrent;
using System.Reflection;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace Galtenix.Tests.Foundation;

/// <summary>
/// The error agent collects every exception into _errors, and the log agent drops all messages.
/// Tests stop the error agent before reading _errors, so every error already sent to it has been
/// handled.
/// </summary>
public class AgentModelDomainTests
{
    /// <summary>
    /// Bounds each wait, so a delivery that never comes fails the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    private readonly ConcurrentQueue<Exception> _errors = new();
    private readonly IAgent<Exception> _errorAgent;
    private readonly IAgent<LogMessage> _logAgent = Agent.Start<LogMessage>("log", _ => Task.CompletedTask);

    public AgentModelDomainTests()
        => _errorAgent = Agent.Start<Exception>("errors", e => { _errors.Enqueue(e); return Task.CompletedTask; });

    [Fact]
    public async Task Aggregate_RecordsTheEventOfItsCommand_AndTheDomainHandlerDeliversIt()
    {
        var handlers = Agents.StartDomainHandlers(_errorAgent, _logAgent);
        var delivered = new TaskCompletionSource<Renamed>();
        var handler = handlers.RegisterHandler<Renamed>(e => delivered.SetResult(e));
        var tag = new Tag();

        tag.Execute(new Rename("Motor"));
        // Delivers the events the command recorded and then leaves the aggregate with none
        // recorded, as the last assertion checks.
        await handler.SendAllRecordedEvents(tag);

        Assert.Equal("Motor", (await delivered.Task.WaitAsync(Timeout)).Name);
        Assert.Equal("Motor", tag.Name);
        Assert.Empty(tag.GetRecordedEvents());
    }

    [Fact]
    public async Task EventStore_KeepsTheLatestSnapshotOfAStream_AndRefusesAnAppendToAStreamNotCreated()
    {
        var store = Agents.StartEventStore(_errorAgent, _logAgent);

        await store.Send(new CreateEventStream("tags"));
        await store.Send(new AppendSnapshotToStream("tags", "first"));
        await store.Send(new AppendSnapshotToStream("tags", "second"));
        // The stream "other" was never created: the append goes to the error agent as
        // EventStreamNotCreatedException, and its latest snapshot is null.
        await store.Send(new AppendSnapshotToStream("other", "lost"));

        Assert.Equal("second", await store.Ask<object>(new GetLatestSnapshot("tags")).WaitAsync(Timeout));
        Assert.Null(await store.Ask<object>(new GetLatestSnapshot("other")).WaitAsync(Timeout));
        // Creating "tags" a second time gives the ArgumentException, the second of the two
        // collected errors.
        await store.Send(new CreateEventStream("tags"));
        // The store is stopped before the error agent, so both errors reach _errors before it is
        // read.
        await store.Stop().CompletionTask;
        await _errorAgent.Stop().CompletionTask;
        Assert.Collection(_errors,
            e => Assert.IsType<EventStreamNotCreatedException>(e),
            e => Assert.IsType<ArgumentException>(e));
    }

    [Fact]
    public void Aggregate_FindsACommandByItsExactType_AndReturnsTheResultOfAResultCommand()
    {
        var tag = new Tag();

        // RenameLoudly derives from Rename, but only Rename has a handler; lookup by exact type
        // finds none and throws.
        Assert.Throws<UnhandledAggregateCommandException>(() => tag.Execute(new RenameLoudly("Pump")));
        Assert.True(tag.Execute(new Check("ok")).IsOk);
        // An empty name makes the handler return an ArgumentException in place of Ok().
        Assert.False(tag.Execute(new Check("")).IsOk);
    }

    [Fact]
    public async Task HandlerChain_FiresOnlyForTheExactEventType_RunsTransactionalHandlersInline_AndReportsFailures()
    {
        var handlers = Agents.StartDomainHandlers(_errorAgent, _logAgent);
        var seen = new ConcurrentQueue<string>();
        var release = new TaskCompletionSource();
        // The chain holds an inline handler, a queued handler held until release, a handler for
        // the base type DomainEvent that never fires for Renamed, and an inline handler that
        // throws.
        var chain = handlers.RegisterTransactionalHandler<Renamed>(_ => seen.Enqueue("inline"))
            .AddHandler<Renamed>(async _ => { await release.Task; seen.Enqueue("queued"); }, handlers)
            .AddHandler<DomainEvent>(_ => seen.Enqueue("base type"), handlers)
            .AddTransactionalHandler<Renamed>(_ => throw new InvalidOperationException("handler failed"), handlers);

        await chain.Send(new Renamed("Valve"));
        // Once Send completes, only the inline handler has run; the queued one is still waiting on
        // release.
        Assert.Equal(["inline"], seen);
        release.SetResult();
        // Stopping the handlers waits for the released queued handler, so "queued" is recorded
        // before the check.
        await handlers.Stop().CompletionTask;
        await _errorAgent.Stop().CompletionTask;

        Assert.Equal(["inline", "queued"], seen);
        // The thrown exception reaches the error agent wrapped in a TargetInvocationException,
        // with the original message as its inner exception.
        Assert.Equal("handler failed", Assert.IsType<TargetInvocationException>(Assert.Single(_errors)).InnerException!.Message);
    }

    private sealed class Renamed(string name) : DomainEvent
    {
        public string Name { get; } = name;
    }

    private class Rename(string name) : AggregateCommand
    {
        public string Name { get; } = name;
    }

    private sealed class RenameLoudly(string name) : Rename(name);

    private sealed class Check(string name) : AggregateCommandWithResult
    {
        public string Name { get; } = name;
    }

    private sealed class Tag : AggregateRoot<Guid>
    {
        public Tag()
        {
            // Rename sets Name and records Renamed; that recorded event is the one
            // SendAllRecordedEvents delivers.
            RegisterHandler<Rename>(c => { Name = c.Name; RecordEvent(new Renamed(c.Name)); });
            RegisterHandler<Check>(c => c.Name.Length > 0 ? Ok() : new ArgumentException("empty name"));
        }

        public override Guid UniqueId { get; } = Guid.NewGuid();
        public string Name { get; private set; } = "";
    }
}
