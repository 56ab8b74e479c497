/*
 * Runs a one-step saga that asks for the current breakpoints and publishes their combined state.
 * The constructor registers a single pivoting step. PollBreakpoints opens a single-message return
 * channel and sends RequestBreakpointsCommand carrying it. The reply arrives in
 * HandleBreakpointsResult, which reduces the list to a BreakpointsState, sends
 * BreakpointsPolledEvent on the bus and continues the saga, or hands a failed result to
 * SagaFailure. Success and failure both complete the same CompletionHeader.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using MessageBus;
using OnlineMode.Messages;
using OnlineMode.Messages.Events;

namespace OnlineMode.Application.PollBreakpointsSaga
{
    public class PollBreakpointsService : Orchestrator
    {
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly CompletionHeader _header;

        public PollBreakpointsService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IMessageBus messageBus,
            IReturnAddress returnAddress, CompletionHeader header) : base(errorHandler, logAgent)
        {
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _header = header;
            // PollBreakpoints never calls ContinueSaga itself; that only happens in
            // HandleBreakpointsResult once the reply has been handled.
            AddPivotingStep("PollBreakpoints", PollBreakpoints);
        }

        private Task PollBreakpoints()
        {
            // The return channel is created first because the command carries it, and the reply is
            // routed through it to HandleBreakpointsResult.
            return Task.CompletedTask
                .Then(() => _returnAddress.CreateSingleMessageChannel<RequestBreakpointsResult>(HandleBreakpointsResult))
                .Then((IMessageChannel<RequestBreakpointsResult> returnChannel) =>
                       _messageBus.Send(new RequestBreakpointsCommand(returnChannel)));
        }

        private Task HandleBreakpointsResult(RequestBreakpointsResult result)
        {
            return result.Handle((ImmutableArray<Breakpoint> breakpoints) => Task.CompletedTask
                    .Then(() =>
                    {
                        var isBreakpointEnabled = breakpoints.Any(b => b.IsEnabled);
                        var isBreakpointDisabled = breakpoints.Any(b => !b.IsEnabled);
                        return (isBreakpointEnabled, isBreakpointDisabled);
                    })
                    .Then((tuple) =>
                    {
                        // Example: two enabled and one disabled breakpoint set both flags, giving
                        // Initialized | NotInitialized, while an empty array sets neither and
                        // falls through to NoBreakpoints.
                        if (tuple is { isBreakpointEnabled: true, isBreakpointDisabled: true })
                            return BreakpointsState.Initialized | BreakpointsState.NotInitialized;

                        if (tuple.isBreakpointEnabled)
                            return BreakpointsState.Initialized;

                        if (tuple.isBreakpointDisabled)
                            return BreakpointsState.NotInitialized;

                        return BreakpointsState.NoBreakpoints;
                    })
                    .Then(breakpointsState =>
                         _messageBus.Send(new BreakpointsPolledEvent(breakpointsState)))
                    .Then(ContinueSaga),
                SagaFailure);
        }

        /// <summary>
        /// The header is completed on success and failure alike, so it ends in both outcomes.
        /// </summary>
        protected override Task OnSagaCompleted() => Task.CompletedTask.Then(() => _header.Complete());

        protected override Task OnSagaFailed() => Task.CompletedTask.Then(() => _header.Complete());
    }
}
