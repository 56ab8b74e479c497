/*
 * F2 AgentModel: an agent's mailbox, a reply agent, a many-readers/one-writer repository, a saga
 * that compensates, the dispatcher with confirmation, triggers and time-outs; then the rules they
 * rest on (handler errors go to the error agent, unknown messages to the hook, an Ask after Stop is
 * refused, reads never overtake a write, the endings of a saga, the dispatcher drops a waiter after
 * its time to live, one-shot triggers and time-outs).
 */
using System.Collections.Concurrent;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using Timeout = AgentModel.Timeout;

namespace Galtenix.Tests.Foundation;

public class AgentModelTests
{
    /// <summary>
    /// Collects every exception the error agent receives. It is a ConcurrentQueue because the
    /// agent's handler may enqueue on another thread than the one the test asserts on.
    /// </summary>
    private readonly ConcurrentQueue<Exception> _errors = new();
    private readonly ConcurrentQueue<string> _log = new();
    private readonly IAgent<Exception> _errorAgent;
    private readonly IAgent<LogMessage> _logAgent;

    public AgentModelTests()
    {
        // xUnit builds a new instance for each test, so every test starts with empty queues and
        // freshly started error and log agents. A test that checks these queues first stops the
        // agent and awaits CompletionTask, so every message sent so far has been handled.
        _errorAgent = Agent.Start<Exception>("errors", e => { _errors.Enqueue(e); return Task.CompletedTask; });
        _logAgent = Agent.Start<LogMessage>("log", m => { _log.Enqueue(m.ToString()); return Task.CompletedTask; });
    }

    [Fact]
    public async Task Agent_HandlesItsMessagesInOrder_SendsHandlerErrorsToTheErrorAgent_AndStopWaitsForTheLast()
    {
        var seen = new List<int>();
        // The handler yields before recording, so each message is handled asynchronously. The
        // plain List stays correct and ordered only if the agent runs one handler at a time, in
        // send order.
        var agent = Agent.Start<int>("probe", async i =>
        {
            await Task.Yield();
            // The throw expression is evaluated before Add, so 7 is never appended. Its exception
            // goes to the handler given as the third argument, the error agent's Send.
            seen.Add(i == 7 ? throw new InvalidOperationException("seven") : i);
        }, _errorAgent.Send);

        foreach (var i in Enumerable.Range(0, 200)) await agent.Send(i);
        // Awaiting CompletionTask waits until all 200 sent messages have been handled, so the
        // assertions below see the final list.
        await agent.Stop().CompletionTask;
        await _errorAgent.Stop().CompletionTask;

        // Expected: the 199 values 0..199 without 7, in the order they were sent.
        Assert.Equal(Enumerable.Range(0, 200).Where(i => i != 7), seen);
        Assert.Equal("seven", Assert.Single(_errors).Message);
        // Once stopped, the agent refuses new messages with AgentWasStoppedException rather than
        // dropping them.
        await Assert.ThrowsAsync<AgentWasStoppedException>(() => agent.Send(200));
    }

    [Fact]
    public async Task ReplyAgent_AnswersAskAfterTheMessagesSentBefore_AnUnknownMessageReachesTheHook_AndAskAfterStopIsRefused()
    {
        var counter = new Counter(_errorAgent);

        await counter.Send(new Add(2));
        await counter.Send("not a command");
        // AddTwice(3) has no handler of its own. Its inherited Amount is 6, and the expected total
        // below needs the Add handler to take it.
        await counter.Send(new AddTwice(3));

        // Total = 2 from Add(2) + 6 from AddTwice(3); the string adds nothing. The Ask is queued
        // after the three Sends, so it answers only after all of them were handled.
        Assert.Equal(8, await counter.Ask<int>(new Total()));
        Assert.Equal("not a command", Assert.Single(counter.Unhandled));

        // Plain sends are ignored here. The third argument computes the answer to an Ask, so
        // Ask<int>(2) is expected to give 4.
        var doubler = Agent.Start<int>("doubler", _ => Task.CompletedTask, i => Task.FromResult<object>(i * 2));
        Assert.Equal(4, await doubler.Ask<int>(2));
        await doubler.Stop().CompletionTask;
        // WaitAsync bounds the wait at 10 seconds: an Ask that is never answered fails the test
        // with a TimeoutException instead of hanging it.
        await Assert.ThrowsAsync<AgentWasStoppedException>(() => doubler.Ask<int>(3).WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task Repository_WritesOneAtATime_AndAReadSeesEveryEarlierWrite()
    {
        var repository = new AccountRepository(_errorAgent);

        // Twenty deposits are sent at once. Each handler reads, delays and writes back, so two
        // writes running together would lose a deposit and leave the balance below 20.
        await Task.WhenAll(Enumerable.Range(0, 20).Select(_ => repository.Send(new Deposit(1))));
        var account = await repository.Ask(new Load()).WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(20, account.Balance);
        // Stays false only if no two Deposit handlers were ever inside at the same time.
        Assert.False(repository.WritesOverlapped);
        await repository.Stop().CompletionTask;
    }

    [Fact]
    public async Task Saga_WhoseStepFails_UndoesTheFinishedStepsInReverseOrder()
    {
        // Ship is the pivot and throws. Pay and reserve already finished, so they are undone in
        // reverse order. Load is read-only and has no undo.
        var saga = new CheckoutSaga(_errorAgent, _logAgent, failAt: "ship");

        await saga.Start();

        Assert.Equal("compensated", await saga.Ending.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(["load", "reserve", "pay", "ship", "undo pay", "undo reserve"], saga.Trace);
        await _errorAgent.Stop().CompletionTask;
        // The message is "ship" because Step throws with the step's own name.
        Assert.Equal("ship", Assert.Single(_errors).Message);
    }

    /// <summary>
    /// Rows: no failure runs all four steps. A failing reserve undoes nothing, because no
    /// compensable step had finished. A rejecting pay undoes nothing either, although reserve had
    /// finished. An empty string matches no step name.
    /// </summary>
    [Theory]
    [InlineData("", "", "completed", "load reserve pay ship")]
    [InlineData("reserve", "", "compensated", "load reserve")]
    [InlineData("", "pay", "rejected", "load reserve pay")]
    public async Task Saga_EndsByItsSteps_AndUndoesNothingWhenNothingWasChangedOrItWasRejected(string failAt, string rejectAt, string ending, string trace)
    {
        var saga = new CheckoutSaga(_errorAgent, _logAgent, failAt, rejectAt);

        await saga.Start();

        Assert.Equal(ending, await saga.Ending.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(trace, string.Join(" ", saga.Trace));
    }

    [Fact]
    public async Task Dispatcher_HoldsWorkUntilEarlierWorkOfItsCorrelationIdIsConfirmed_AndRunsOtherWorkMeanwhile()
    {
        var dispatcher = Agents.StartMessageDispatcherWithConfirmation(_errorAgent, _logAgent);
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());
        var firstA = new TaskCompletionSource();
        var trace = new ConcurrentQueue<string>();
        var secondA = new TaskCompletionSource();
        var onlyB = new TaskCompletionSource();

        // This work takes the header and confirms it only when firstA completes. Until then, later
        // work for correlation id a must wait.
        await dispatcher.Forward(header => { trace.Enqueue("A1"); return firstA.Task.ContinueWith(_ => header.Complete()); }, [a]);
        // B has a different correlation id, so it may run while A1 is still unconfirmed.
        await dispatcher.Forward(() => { trace.Enqueue("B1"); onlyB.SetResult(); return Task.CompletedTask; }, [b]);
        await dispatcher.Forward(() => { trace.Enqueue("A2"); secondA.SetResult(); return Task.CompletedTask; }, [a]);

        await onlyB.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // B ran, but A2 has not: it is held behind the unconfirmed A1.
        Assert.False(secondA.Task.IsCompleted);
        firstA.SetResult();
        await secondA.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // A2 ran last, and each piece of work ran exactly once.
        Assert.Equal(("A2", 3), (trace.Last(), trace.Count));
    }

    [Fact]
    public async Task Dispatcher_DropsAWaiterThatOutlivesItsTimeToLive()
    {
        var dispatcher = Agents.StartMessageDispatcherWithConfirmation(_errorAgent, _logAgent, messageLifeTime: 300);
        var id = Guid.NewGuid();
        var next = new TaskCompletionSource();

        // This work never calls header.Complete. The next work for the same id can only run after
        // the dispatcher drops the waiter once messageLifeTime runs out.
        await dispatcher.Forward(_ => Task.CompletedTask, [id]);
        await dispatcher.Forward(() => { next.SetResult(); return Task.CompletedTask; }, [id]);

        await next.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Stopping the log agent ensures the drop message has been enqueued before _log is
        // searched.
        await _logAgent.Stop().CompletionTask;
        Assert.Contains(_log, line => line.Contains("is dropped"));
    }

    [Fact]
    public async Task TriggerByCount_FiresOnceAtItsCount_AndAnErrorAfterwardsIsIgnored()
    {
        var (completed, failed) = (0, 0);
        // The callbacks increment the captured locals, so the counts show how often each one
        // fired.
        var trigger = Trigger.CreateByCount(3, () => Task.FromResult(++completed), () => Task.FromResult(++failed));

        // The third Signal fires the completion. The fourth and fifth Signal and the later
        // SignalError change nothing.
        for (var i = 0; i < 5; i++) await trigger.Signal();
        await trigger.SignalError();

        Assert.Equal((1, 0), (completed, failed));

        // The error comes first and fires the failure once. The two following Signals reach the
        // count of 2 but do not fire the completion, so completed stays at the 1 from the first
        // trigger.
        var failing = Trigger.CreateByCount(2, () => Task.FromResult(++completed), () => Task.FromResult(++failed));
        await failing.SignalError();
        await failing.Signal();
        await failing.Signal();
        Assert.Equal((1, 1), (completed, failed));
    }

    [Fact]
    public async Task Timeout_FiresOnceUnlessCancelledFirst()
    {
        var fired = new TaskCompletionSource();
        var timeout = Timeout.Start(20, () => { fired.SetResult(); return Task.CompletedTask; }, _errorAgent);
        await fired.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // After it has fired, the timeout can no longer be cancelled.
        Assert.False(timeout.TryCancel());

        // The callback throws. Because the error agent is passed here, a firing after cancellation
        // would show up as an entry in _errors.
        var cancelled = Timeout.Start(50, () => throw new InvalidOperationException("fired after cancel"), _errorAgent);
        Assert.True(cancelled.TryCancel());
        // 150 is well past the 50 given to Start, so the callback would have run by now if the
        // cancellation had not held.
        await Task.Delay(150);
        await _errorAgent.Stop().CompletionTask;
        Assert.Empty(_errors);
    }

    /// <summary>
    /// Not sealed, so that AddTwice can derive from it. AddTwice reuses the inherited Amount, which
    /// holds the doubled value.
    /// </summary>
    private record Add(int Amount);

    private sealed record AddTwice(int Amount) : Add(Amount * 2);

    private sealed record Total;

    /// <summary>
    /// Registers its handlers in the constructor. _total is a plain int, changed only inside
    /// handlers, so its correctness depends on the agent handling one message at a time.
    /// </summary>
    private sealed class Counter : BaseReplyAgent
    {
        private int _total;

        public Counter(IAgent<Exception> errors) : base(errors)
        {
            RegisterHandler<Add>(add => { _total += add.Amount; });
            RegisterAskHandler<Total, int>(_ => _total);
        }

        public ConcurrentQueue<object> Unhandled { get; } = new();

        /// <summary>
        /// Receives every message that has no registered handler, here the string. The exception
        /// carries the original message.
        /// </summary>
        protected override Task UnhandledMessage(UnhandledMessageException exception)
        {
            Unhandled.Enqueue(exception.UnhandledMessage);
            return Task.CompletedTask;
        }
    }

    private sealed class Account : AggregateRoot<Guid>
    {
        public override Guid UniqueId { get; } = Guid.NewGuid();
        public int Balance { get; set; }
    }

    private sealed record Deposit(int Amount);

    private sealed record Load;

    /// <summary>
    /// Load returns the live _account instance, so the balance the test reads is the one the
    /// deposits changed.
    /// </summary>
    private sealed class AccountRepository : RepositoryAgent<Account, Guid>
    {
        private readonly Account _account = new();
        /// <summary>
        /// Number of Deposit handlers running right now.
        /// </summary>
        private int _writing;

        public AccountRepository(IAgent<Exception> errors) : base(errors)
        {
            RegisterHandler<Deposit>(async deposit =>
            {
                // Increment returns the new count, so a value above 1 means another write is in
                // progress. The |= keeps the flag true once it is set.
                WritesOverlapped |= Interlocked.Increment(ref _writing) > 1;
                var balance = _account.Balance;
                // The delay between reading and writing the balance widens the window in which
                // overlapping writes would lose a deposit.
                await Task.Delay(1);
                _account.Balance = balance + deposit.Amount;
                Interlocked.Decrement(ref _writing);
            });
            RegisterAskHandler<Load, Account>(_ => _account);
        }

        public bool WritesOverlapped { get; private set; }
    }

    /// <summary>A read-only step, two compensable steps and a pivot; one may fail or reject.</summary>
    private sealed class CheckoutSaga : Orchestrator
    {
        private readonly string _failAt;
        private readonly string _rejectAt;

        public CheckoutSaga(IAgent<Exception> errors, IAgent<LogMessage> log, string failAt = "", string rejectAt = "") : base(errors, log)
        {
            (_failAt, _rejectAt) = (failAt, rejectAt);
            AddReadOnlyStep("load", () => Step("load"));
            AddCompensableStep("reserve", () => Step("reserve"), () => Undo("reserve"));
            AddCompensableStep("pay", () => Step("pay"), () => Undo("pay"));
            AddPivotingStep("ship", () => Step("ship"));
        }

        public List<string> Trace { get; } = [];

        /// <summary>
        /// RunContinuationsAsynchronously keeps the test's continuation from running inline inside
        /// End, on the saga's own call path.
        /// </summary>
        public TaskCompletionSource<string> Ending { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        private Task Step(string name)
        {
            Trace.Add(name);
            if (name == _failAt) throw new InvalidOperationException(name);
            // Each step must call ContinueSaga or RejectSaga to move the saga on; a thrown
            // exception takes the failing path instead.
            return name == _rejectAt ? RejectSaga("refused") : ContinueSaga();
        }

        private Task Undo(string name)
        {
            Trace.Add("undo " + name);
            // CompensateSaga moves on to the next compensation in reverse order.
            return CompensateSaga();
        }

        protected override Task OnSagaCompleted() => End("completed");
        protected override Task OnSagaFailed() => End("failed");
        protected override Task OnSagaCompensated() => End("compensated");
        protected override Task OnSagaRejected() => End("rejected");

        private Task End(string ending)
        {
            // TrySetResult keeps a second ending from throwing; only the first ending is kept.
            Ending.TrySetResult(ending);
            return Task.CompletedTask;
        }
    }
}
