/*
 * Builds one-shot triggers: each factory keeps counters and a triggered flag in captured local
 * variables and hands closures over them to a small struct, whose Signal and SignalError just call
 * those closures. A success callback runs once its condition holds, which is a number of signals
 * reached, a set of enum flags collected, or simply the first signal. A compare-exchange on the
 * shared flag lets only one call ever fire, success or error. Where a Timeout is given, the winner
 * must also cancel it through TryCancel before its callback runs. Copies of a trigger struct share
 * the same closures, so they share this state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace AgentModel
{
    /// <summary>
    /// Pairs a success delegate with an error delegate; a default instance holds null delegates, so
    /// calling Signal or SignalError on it throws NullReferenceException.
    /// </summary>
    public readonly struct Trigger
    {
        private readonly Func<Task> _signal;
        private readonly Func<Task> _errorFunc;
        
        /// <summary>
        /// Internal, so code outside this assembly gets triggers only from the factories, which
        /// wire both delegates to one shared flag.
        /// </summary>
        internal Trigger(Func<Task> signal, Func<Task> errorFunc)
        {
            _signal = signal;
            _errorFunc = errorFunc;
        }
        
        public Task Signal() => _signal();
        public Task SignalError() => _errorFunc();
        
        /// <summary>
        /// Each call increments the counter atomically, and the count check comes before the
        /// compare-exchange, so early signals leave the flag untouched. With count 3, signals one
        /// and two do nothing, the third sees 3, claims the flag and runs completedFunc, and a
        /// fourth fails the compare-exchange. A count of zero or less fires on the first signal.
        /// </summary>
        public static CompletionTrigger CreateByCount(int count, Func<Task> completedFunc)
        {
            var resultCount = 0;
            var triggered = 0;
            return new CompletionTrigger(() =>
                Some(Interlocked.Increment(ref resultCount))
                    .Where(current => current >= count)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Tap(_ => completedFunc()));
        }

        /// <summary>
        /// Success and error share one triggered flag, so whichever claims it first wins and the
        /// other becomes a no-op; the error path ignores the count, so SignalError after two of
        /// three signals still runs errorFunc and blocks completion.
        /// </summary>
        public static Trigger CreateByCount(int count, Func<Task> completedFunc, Func<Task> errorFunc)
        {
            var resultCount = 0;
            var triggered = 0;
            return new Trigger(() =>
                    Some(Interlocked.Increment(ref resultCount))
                        .Where(current => current >= count)
                        .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Tap(_ => completedFunc()),
                Fun(() =>
                    Some(Unit.Default)
                        .Where((_) => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Tap(_ => errorFunc()).Ignore()));
        }

        /// <summary>
        /// TryCancel runs only after the flag is claimed, so only the winning signal touches the
        /// timeout; if it returns false the callback is skipped, and because the flag is already
        /// set no later signal can fire.
        /// </summary>
        public static CompletionTrigger CreateByCount(int count, Func<Task> completedFunc, Timeout timeout)
        {
            var resultCount = 0;
            var triggered = 0;
            return new CompletionTrigger(() =>
                Some(Interlocked.Increment(ref resultCount))
                    .Where(current => current >= count)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => completedFunc()));
        }

        /// <summary>
        /// Combines the shared flag of the error overload with the timeout check above; the error
        /// path must also get true from TryCancel before errorFunc runs.
        /// </summary>
        public static Trigger CreateByCount(int count, Func<Task> completedFunc, Func<Task> errorFunc, Timeout timeout)
        {
            var resultCount = 0;
            var triggered = 0;
            return new Trigger(() =>
                    Some(Interlocked.Increment(ref resultCount))
                        .Where(current => current >= count)
                        .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Where(_ => timeout.TryCancel())
                        .Tap(_ => completedFunc()),
                Fun(() =>
                    Some(Unit.Default)
                        .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Where(_ => timeout.TryCancel())
                        .Tap(_ => errorFunc()).Ignore()));
        }

        /// <summary>
        /// Each signal ORs its flags into an accumulator, and the trigger fires once every bit of
        /// condition is present; extra bits do not block it. With condition A|B, Signal(A) leaves B
        /// missing and Signal(B) completes the set and runs completed. A condition with no bits
        /// fires on the first signal.
        /// </summary>
        public static CompletionTrigger<TEnum> Create<TEnum>(TEnum condition, Func<Task> completed, Timeout timeout) where TEnum : Enum
        {
            if (!Attribute.IsDefined(typeof(TEnum), typeof(FlagsAttribute)))
                throw new ArgumentException("Enum must have [Flags] attribute");

            var current = 0L;
            var triggered = 0;
            // Enum values are widened to long so the accumulator can be updated with
            // Interlocked.Or.
            var target = Convert.ToInt64(condition);
            return new CompletionTrigger<TEnum>(t =>
                Some(Unit.Default)
                    .Tap(_ => Interlocked.Or(ref current, Convert.ToInt64(t)))
                    .Where(_ => (current & target) == target)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => completed()));  
        }

        /// <summary>
        /// Same flag accumulation as above, with an error path that needs no flags but must claim
        /// the shared flag and cancel the timeout.
        /// </summary>
        public static Trigger<TEnum> Create<TEnum>(TEnum condition, Func<Task> completed, Func<Task> errorFunc, Timeout timeout) where TEnum : Enum
        {
            if (!Attribute.IsDefined(typeof(TEnum), typeof(FlagsAttribute)))
                throw new ArgumentException("Enum must have [Flags] attribute");

            var current = 0L;
            var triggered = 0;
            var target = Convert.ToInt64(condition);
            return new Trigger<TEnum>(t =>
                    Some(Unit.Default)
                        .Tap(_ => Interlocked.Or(ref current, Convert.ToInt64(t)))
                        .Where(_ => (current & target) == target)
                        .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Where(_ => timeout.TryCancel())
                        .Tap(_ => completed()), 
                () =>
                    Some(Unit.Default)
                        .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                        .Where(_ => timeout.TryCancel())
                        .Tap(_ => errorFunc()));
        }

        /// <summary>
        /// Fires at most once: the first of Signal or SignalError to claim the flag and cancel the
        /// timeout passes its argument to its callback, and every later call does nothing.
        /// </summary>
        public static Trigger<T, TError> Create<T, TError>(Func<T, Task> completedFunc, Func<TError, Task> errorFunc, Timeout timeout)
        {
            var triggered = 0;
            return new Trigger<T, TError>(Fun((T arg) => Some(Unit.Default)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => completedFunc(arg)).Ignore()), 
                Fun((TError arg) => Some(Unit.Default)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => errorFunc(arg)).Ignore()));
        }

        /// <summary>
        /// Argument-free form of the factory above, with the same first-call-wins rule.
        /// </summary>
        public static Trigger Create(Func<Task> completedFunc, Func<Task> errorFunc, Timeout timeout)
        {
            var triggered = 0;
            return new Trigger(Fun(() => Some(Unit.Default)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => completedFunc()).Ignore()), 
                Fun(() => Some(Unit.Default)
                    .Where(_ => Interlocked.CompareExchange(ref triggered, 1, 0) == 0)
                    .Where(_ => timeout.TryCancel())
                    .Tap(_ => errorFunc()).Ignore()));
        }
    }
    
    /// <summary>
    /// struct for triggering a task without any argument
    /// </summary>
    public readonly struct CompletionTrigger
    {
        private readonly Func<Task> _signal;

        internal CompletionTrigger(Func<Task> signal) => _signal = signal;

        public Task Signal() => _signal();
    }
    
    /// <summary>
    /// struct for triggering a task with one argument
    /// </summary>
    public readonly struct CompletionTrigger<T>
    {
        private readonly Func<T, Task> _signal;

        internal CompletionTrigger(Func<T, Task> signal) => _signal = signal;

        public Task Signal(T value) => _signal(value);
    }

    /// <summary>
    /// struct for triggering success or failure
    /// </summary>
    public readonly struct Trigger<T>
    {
        private readonly Func<T, Task> _signal;
        private readonly Func<Task> _errorFunc;
        
        internal Trigger(Func<T, Task> signal, Func<Task> errorFunc)
        {
            _signal = signal;
            _errorFunc = errorFunc;
        }
        
        public Task Signal(T value) => _signal(value);
        public Task SignalError() => _errorFunc();
    }
    
    /// <summary>
    /// struct for triggering success or failure
    /// </summary>
    public readonly struct Trigger<T, TError>
    {
        private readonly Func<T, Task> _completedFunc;
        private readonly Func<TError, Task> _errorFunc;
        
        internal Trigger(Func<T, Task> completedFunc, Func<TError, Task> errorFunc)
        {
            _completedFunc = completedFunc;
            _errorFunc = errorFunc;
        }
        
        public Task Signal(T arg) => _completedFunc(arg);
        public Task SignalError(TError arg) => _errorFunc(arg);
    }
}
