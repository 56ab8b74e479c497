/*
 * F1 FunctionalProgramming: Task/Result/Option pipelines and the persistent list FList, then the
 * rules they rest on (a failure short-circuits, the token is checked once, a thrown mapper becomes a
 * failure, Sequence stops at the first failure, the lock-free FList update loses no write).
 */
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace Galtenix.Tests.Foundation;

public class FunctionalProgrammingTests
{
    [Fact]
    public async Task Pipelines_RunInOrder_AndAFailureSkipsTheRestOfTheChain()
    {
        // 2 is lifted into Ok, Bind gives 3, Map gives 30, and Match formats the success as "ok
        // 30".
        var ok = await TryCatch(() => Task.FromResult(2))
            .Bind(x => Task.FromResult(Ok(x + 1)))
            .Map(x => x * 10)
            .Then(r => r.Match(v => $"ok {v}", e => e.Message));
        Assert.Equal("ok 30", ok);

        var calls = 0;
        // TryCatch turns the faulted task into a failed Result. Bind and Map are skipped, so calls
        // only gets the 100 from OnFailure.
        var failed = await TryCatch(() => Task.FromException<int>(new InvalidOperationException("no device")))
            .Bind(x => { calls++; return Task.FromResult(Ok(x)); })
            .Map(x => { calls++; return x; })
            .OnFailure(_ => calls += 100);
        Assert.Equal(100, calls);
        Assert.Equal("no device", failed.Error.Message);

        // Some(3) passes the filter and doubles to 6. Some(1) fails the filter and becomes None,
        // so GetOrElse gives the fallback -1.
        var option = await Task.FromResult(Some(3)).Where(x => x > 2).Map(x => x * 2).GetOrElse(0);
        var none = await Task.FromResult(Some(1)).Where(x => x > 2).Map(x => x * 2).GetOrElse(-1);
        Assert.Equal((6, -1), (option, none));
    }

    [Fact]
    public void FList_BuiltByCollectionExpression_KeepsOrderThroughItsOperations()
    {
        FList<int> list = [1, 2, 3, 4];

        Assert.Equal([20, 40], list.Where(x => x % 2 == 0).Select(x => x * 10));
        // Choose keeps the odd values [1, 3], and Reverse turns them into [3, 1].
        Assert.Equal([3, 1], list.Choose(x => x % 2 == 1 ? Some(x) : None).Reverse());
        Assert.Equal([0, 1, 2, 3, 4, 5], list.AddFirst(0).AddLast(5));
        // == compares contents: two separately built lists with the same items are equal.
        Assert.True(list == new[] { 1, 2, 3, 4 }.ToFList());
        Assert.True(list.AddLast(5) != list);
        // SafeHead gives an Option, so an empty list yields None instead of throwing.
        Assert.Equal((Some(1), false), (list.SafeHead, FList<int>.Empty.SafeHead.IsSome));
    }

    [Fact]
    public async Task CancelledToken_FailsTheStep_WithoutCallingIt()
    {
        var called = false;
        var result = await Task.FromResult(Ok(1))
            .Bind(x => { called = true; return Task.FromResult(Ok(x)); }, new CancellationToken(true));

        Assert.False(called);
        Assert.IsType<OperationCanceledException>(result.Error);
    }

    [Fact]
    public async Task ThrowingMapper_BecomesAFailedResult_ButAThrowingBindFaultsTheTask()
    {
        // An exception thrown by a Map function is caught and becomes the failure of the result.
        var mapped = await Task.FromResult(Ok(1)).Map(Fun<int, int>(_ => throw new FormatException()));
        Assert.IsType<FormatException>(mapped.Error);

        // An exception thrown by a Bind function is not caught; it faults the returned task.
        await Assert.ThrowsAsync<FormatException>(() =>
            Task.FromResult(Ok(1)).Bind(Fun<int, Result<int>>(_ => throw new FormatException())));
    }

    [Fact]
    public void Sequence_StopsAtTheFirstFailure()
    {
        var read = 0;
        // read counts how many items the sequence has produced, showing how far Sequence
        // enumerated.
        IEnumerable<Result<int>> Items()
        {
            read++; yield return Ok(1);
            read++; yield return new TimeoutException();
            read++; yield return Ok(3);
        }

        Assert.IsType<TimeoutException>(Items().Sequence().Error);
        // Sequence stops at the second item, which is the failure, so the third item is never
        // produced.
        Assert.Equal(2, read);
        Assert.Equal([1, 3], new[] { Ok(1), Ok(3) }.Sequence().Value);
        // A single None makes the whole sequence None.
        Assert.False(new Option<int>[] { Some(1), None }.Sequence().IsSome);
    }

    [Fact]
    public void InterlockedUpdate_LosesNoWriteUnderContention_AndSkipsAnUnchangedList()
    {
        var shared = FList<int>.Empty;
        // 4000 parallel updates each prepend their own i to the shared list. Afterwards the list
        // must hold all 4000 values, none lost or duplicated.
        Parallel.For(0, 4000, i => FListInterlocked.Update(ref shared, (list, x) => list.AddFirst(x), i));

        Assert.Equal(4000, shared.Count());
        Assert.Equal(Enumerable.Range(0, 4000), shared.OrderBy(x => x));
        // An update function that returns the list unchanged makes Update report false.
        Assert.False(FListInterlocked.Update(ref shared, list => list));
    }
}
