/*
 * F3 MessageBus: a command reaches the endpoint named after its namespace and its reply comes back
 * on the sender's channel, not through the bus; then the rules of routing, event fan-out and the
 * error paths (handler exception, no endpoint). The probe messages live in namespaces whose first
 * segment routes them, as the program's own message assemblies do.
 */
using AgentModel.Contract;
using Galtenix.Tests.Foundation;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;

namespace Probe.Messages
{
    /// <summary>
    /// The header carries the sender's return address. The handler replies through the header's
    /// result channel, not through the bus.
    /// </summary>
    public sealed class PingCommand(ReturnAddressHeader<string> header, string text) : Command<ReturnAddressHeader<string>>(header)
    {
        public string Text { get; } = text;
    }

    /// <summary>
    /// The first segment of the Probe.Messages namespace routes these messages to the endpoint
    /// named "ProbeContext".
    /// </summary>
    public sealed class BoomCommand : Command;

    public sealed class TickEvent : Event;

    public sealed class NobodyEvent : Event;
}

namespace Gauge.Messages
{
    /// <summary>
    /// No endpoint is named "GaugeContext", so this command is expected to reach the endpoint named
    /// "Gauge".
    /// </summary>
    public sealed class ReadGaugeCommand : Command;
}

namespace Stray.Messages
{
    /// <summary>
    /// Neither "StrayContext" nor "Stray" is bound, so this command has no endpoint.
    /// </summary>
    public sealed class LostCommand : Command;
}

namespace Galtenix.Tests.Foundation
{
    using Gauge.Messages;
    using Probe.Messages;
    using Stray.Messages;

    public class MessageBusTests
    {
        [Fact]
        public async Task Command_ReachesItsContext_AndTheReplyComesBackOnTheSendersChannel()
        {
            var (bus, log) = Bus();
            var returnAddress = new ReturnAddress("Tests");
            var replies = new List<string>();
            // A single-message channel: only the first reply reaches the callback. The later
            // "late" Send is expected to be left out of replies.
            var channel = returnAddress.CreateSingleMessageChannel<string>(reply => { replies.Add(reply); return Task.CompletedTask; });

            await bus.Send(new PingCommand(returnAddress.CreateHeader(channel), "hi"));
            await channel.Send("late");

            Assert.Equal(["pong hi"], replies);
            // The command was handled once, by the Probe endpoint.
            Assert.Equal(["ProbeContext Ping"], log.Handled);
        }

        [Fact]
        public async Task Command_GoesToTheEndpointNamedBySegmentWithoutContext_ElseToTheErrorAgent()
        {
            var (bus, log) = Bus();

            await bus.Send(new ReadGaugeCommand());
            await bus.Send(new LostCommand());

            Assert.Equal(["Gauge ReadGauge"], log.Handled);
            // The missing endpoint is reported to the broker's error agent (the Log), and the
            // report names the "StrayContext" endpoint it looked for.
            Assert.Contains("StrayContext", Assert.Single(log.Errors).Message);
        }

        [Fact]
        public async Task Event_ReachesOnlyTheEndpointsThatHandleIt_AndOneNobodyHandlesIsNoError()
        {
            var (bus, log) = Bus();

            await bus.Send(new TickEvent());
            await bus.Send(new NobodyEvent());

            // Both handling endpoints get the event; Order() sorts because the order of handling
            // is not fixed.
            Assert.Equal(["Gauge Tick", "ProbeContext Tick"], log.Handled.Order());
            // NobodyEvent has no handler, and that produces neither an unhandled entry nor an
            // error.
            Assert.Empty(log.Unhandled);
            Assert.Empty(log.Errors);
        }

        [Fact]
        public async Task HandlerException_GoesToThatEndpointsUnhandledError()
        {
            var (bus, log) = Bus();

            await bus.Send(new BoomCommand());

            // The exception from the handler goes to that endpoint's own UnhandledError, not to
            // the broker's error agent.
            Assert.Equal(["ProbeContext boom"], log.Unhandled);
            Assert.Empty(log.Errors);
        }

        /// <summary>
        /// Builds a fresh kernel for each test. Log is bound as a constant, so the broker and the
        /// endpoints share one instance, and endpoint bindings are named with the names routing
        /// matches.
        /// </summary>
        private static (IMessageBus, Log) Bus()
        {
            var log = new Log();
            var kernel = new StandardKernel();
            kernel.Bind<Log>().ToConstant(log);
            kernel.Bind<IMessageBus>().ToMethod(c => new MessageBroker(c.Kernel, log)).InSingletonScope();
            kernel.Bind<IMessageEndPoint>().To<ProbeEndPoint>().InSingletonScope().Named("ProbeContext");
            kernel.Bind<IMessageEndPoint>().To<GaugeEndPoint>().InSingletonScope().Named("Gauge");
            kernel.Bind<IMessageEndPoint>().To<QuietEndPoint>().InSingletonScope().Named("QuietContext");
            return (kernel.Get<IMessageBus>(), log);
        }

        /// <summary>
        /// Serves both as the broker's error agent and as the record of handled messages. Errors
        /// and Handled are guarded by a lock because handlers may record from different threads.
        /// </summary>
        public sealed class Log : IAgent<Exception>
        {
            public List<string> Handled { get; } = [];
            public List<string> Unhandled { get; } = [];
            public List<Exception> Errors { get; } = [];
            public string Name => "errors";
            public Task Send(Exception message) { lock (this) Errors.Add(message); return Task.CompletedTask; }
            /// <summary>
            /// Stop returns an already completed wait, since nothing is queued.
            /// </summary>
            public StopWaiting Stop() => new(Task.CompletedTask);
            public Task Record(string entry) { lock (this) Handled.Add(entry); return Task.CompletedTask; }
        }

        private sealed class ProbeEndPoint : MessageEndPoint
        {
            private readonly Log _log;

            public ProbeEndPoint(Log log, IMessageBus bus)
            {
                _log = log;
                RegisterCommandHandler<PingCommand>(async c =>
                {
                    await log.Record("ProbeContext Ping");
                    await c.Header.ResultChannel.Send("pong " + c.Text);
                });
                RegisterCommandHandler<BoomCommand>(_ => throw new InvalidOperationException("boom"));
                RegisterEventHandler<TickEvent>(_ => log.Record("ProbeContext Tick"));
            }

            public override Task UnhandledError(Exception exception)
            {
                _log.Unhandled.Add("ProbeContext " + exception.Message);
                return Task.CompletedTask;
            }
        }

        private sealed class GaugeEndPoint : MessageEndPoint
        {
            public GaugeEndPoint(Log log)
            {
                RegisterCommandHandler<ReadGaugeCommand>(_ => log.Record("Gauge ReadGauge"));
                RegisterEventHandler<TickEvent>(_ => log.Record("Gauge Tick"));
            }

            public override Task UnhandledError(Exception exception) => throw exception;
        }

        /// <summary>
        /// Registers no handlers, so routing and event fan-out also see an endpoint that handles
        /// nothing.
        /// </summary>
        private sealed class QuietEndPoint : MessageEndPoint
        {
            public override Task UnhandledError(Exception exception) => throw exception;
        }
    }
}
