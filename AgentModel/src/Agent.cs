/*
 * Static factories that build agents. Each overload packs a name, a handler, optional error and
 * log callbacks and Dataflow execution options into a SimpleAgent or ReplyAgent, and returns it
 * through a narrower interface. The Start and StartSync overloads leave MaxDegreeOfParallelism at
 * the Dataflow default of 1, so queued messages are handled one at a time in arrival order. The
 * StartAsParallel overloads raise that limit and so give up the ordering. Every overload falls
 * back to TaskScheduler.Default when no scheduler is given, and the Name helpers build agent names
 * from type full names.
 */
using AgentModel.Contract;
using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace AgentModel
{
    public static class Agent
    {
        /// <summary>
        /// Untyped one-way agent: handle receives every message as object, and a null errorCallback
        /// or writeLogMessage is passed on as null. singleProducer sets the Dataflow
        /// SingleProducerConstrained hint, which lets the block skip some synchronization. The hint
        /// holds only if callers never send concurrently.
        /// </summary>
        public static IAgent Start(string name, Func<object, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false, bool isParallel = false)
            => new SimpleAgent(name, handle, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer, MaxDegreeOfParallelism = isParallel ? Environment.ProcessorCount : 1 }, errorCallback, writeLogMessage);

        /// <summary>
        /// Same as the untyped Start, but handleAsk is also given, which makes it build a
        /// ReplyAgent and return it as IReplyAgent.
        /// </summary>
        public static IReplyAgent Start(string name, Func<object, Task> handle, Func<object, Task<object>> handleAsk, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
            => new ReplyAgent(name, handle, handleAsk, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer }, errorCallback, writeLogMessage);

        /// <summary>
        /// Typed reply variant: TMessage fixes what handle and handleAsk accept, so a wrong message
        /// type fails at compile time instead of reaching a handler.
        /// </summary>
        public static IReplyAgent<TMessage> Start<TMessage>(string name, Func<TMessage, Task> handle, Func<TMessage, Task<object>> handleAsk, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
            => new ReplyAgent<TMessage>(name, handle, handleAsk, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer }, errorCallback, writeLogMessage);

        public static IAgent<TMessage> Start<TMessage>(string name, Func<TMessage, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false, bool isParallel = false)
            => new SimpleAgent<TMessage>(name, handle, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer, MaxDegreeOfParallelism = isParallel ? Environment.ProcessorCount : 1 }, errorCallback, writeLogMessage);

        /// <summary>
        /// Builds the same SimpleAgent&lt;TMessage&gt; as the typed Start and only exposes it as
        /// ISyncAgent&lt;TMessage&gt;; the options, and so the one-at-a-time processing, are
        /// identical.
        /// </summary>
        public static ISyncAgent<TMessage> StartSync<TMessage>(string name, Func<TMessage, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
            => new SimpleAgent<TMessage>(name, handle, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer }, errorCallback, writeLogMessage);

        /// <summary>
        /// Untyped counterpart: again a plain SimpleAgent, returned as ISyncAgent.
        /// </summary>
        public static ISyncAgent StartSync(string name, Func<object, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
            => new SimpleAgent(name, handle, new ExecutionDataflowBlockOptions { TaskScheduler = taskScheduler ?? TaskScheduler.Default, SingleProducerConstrained = singleProducer }, errorCallback, writeLogMessage);

        /// <summary>
        /// Runs up to Environment.ProcessorCount handlers at once, e.g. 8 on an eight-core machine.
        /// Messages may therefore finish out of order, and handle must tolerate concurrent calls.
        /// </summary>
        public static IAgent<TMessage> StartAsParallel<TMessage>(string name, Func<TMessage, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
        {
            // Only a null or default scheduler is accepted; any other scheduler throws
            // ArgumentException before an agent is created.
            if (taskScheduler != null && taskScheduler != TaskScheduler.Default)
                throw new ArgumentException();

            return new SimpleAgent<TMessage>(
                name,
                handle,
                new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = taskScheduler ?? TaskScheduler.Default,
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    SingleProducerConstrained = singleProducer,
                },
                errorCallback,
                writeLogMessage
            );
        }

        public static IAgent StartAsParallel(string name, Func<object, Task> handle, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false)
        {
            if (taskScheduler != null && taskScheduler != TaskScheduler.Default)
                throw new ArgumentException(nameof(taskScheduler));

            return new SimpleAgent(
                name,
                handle,
                new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = taskScheduler ?? TaskScheduler.Default,
                    MaxDegreeOfParallelism = Environment.ProcessorCount,
                    SingleProducerConstrained = singleProducer,
                },
                errorCallback,
                writeLogMessage
            );
        }

        /// <summary>
        /// Any negative maxDegreeOfParallelism, including the default -1, becomes
        /// Environment.ProcessorCount, so -1 on eight cores gives 8 while 4 stays 4. Unlike
        /// Dataflow's own -1, no value here means unbounded. A value of 0 reaches the Dataflow
        /// options setter, which rejects it with ArgumentOutOfRangeException.
        /// </summary>
        public static IReplyAgent StartAsParallel(string name, Func<object, Task> handle, Func<object, Task<object>> handleAsk, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false, int maxDegreeOfParallelism = -1)
        {
            if (taskScheduler != null && taskScheduler != TaskScheduler.Default)
                throw new ArgumentException(nameof(taskScheduler));

            return new ReplyAgent(
                name,
                handle,
                handleAsk,
                new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = taskScheduler ?? TaskScheduler.Default,
                    MaxDegreeOfParallelism = maxDegreeOfParallelism < 0 ? Environment.ProcessorCount : maxDegreeOfParallelism,
                    SingleProducerConstrained = singleProducer,
                },
                errorCallback,
                writeLogMessage
            );
        }

        /// <summary>
        /// Typed parallel reply variant, with the same scheduler check and the same
        /// negative-to-ProcessorCount rule as the untyped one.
        /// </summary>
        public static IReplyAgent<TMessage> StartAsParallel<TMessage>(string name, Func<TMessage, Task> handle, Func<TMessage, Task<object>> handleAsk, Func<Exception, Task> errorCallback = null, Func<LogMessage, Task> writeLogMessage = null, TaskScheduler taskScheduler = null, bool singleProducer = false, int maxDegreeOfParallelism = -1)
        {
            if (taskScheduler != null && taskScheduler != TaskScheduler.Default)
                throw new ArgumentException();

            return new ReplyAgent<TMessage>(
                name,
                handle,
                handleAsk,
                new ExecutionDataflowBlockOptions
                {
                    TaskScheduler = taskScheduler ?? TaskScheduler.Default,
                    MaxDegreeOfParallelism = maxDegreeOfParallelism < 0 ? Environment.ProcessorCount : maxDegreeOfParallelism,
                    SingleProducerConstrained = singleProducer,
                },
                errorCallback,
                writeLogMessage
            );
        }

        /// <summary>
        /// Uses the type's full name, e.g. "Shop.OrderAgent"; the ! only silences the nullable
        /// warning.
        /// </summary>
        public static string NameFromType<TType>()
            => typeof(TType).FullName!;

        /// <summary>
        /// Takes the runtime type, so when a base class constructor passes this, the result is the
        /// derived class name.
        /// </summary>
        public static string NameFromType(object agentOwner)
            => agentOwner.GetType().FullName!;

        /// <summary>
        /// Joins the parent's full name and childName with a slash, e.g.
        /// "Shop.OrderAgent/payments".
        /// </summary>
        public static string NameAsChild<TParent>(string childName)
            => typeof(TParent).FullName + "/" + childName;
    }
}
