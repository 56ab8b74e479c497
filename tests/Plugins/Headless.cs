/*
 * What the plug-in tests (tests/Plugins, tests/ConfigurationEditor) share: the one Avalonia headless
 * session of the test assembly (the plug-ins' tabs are Dock documents, Avalonia objects that belong
 * to the UI thread; every test body runs on the session's dispatcher), a wait for a condition that
 * lets the dispatcher work meanwhile, and an agent that records what it is sent. The session's
 * application has a desktop lifetime without a main window.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;

namespace Galtenix.Tests.Plugins;

internal static class Headless
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

    private static readonly Lazy<HeadlessUnitTestSession> Session =
        new(() => HeadlessUnitTestSession.StartNew(typeof(TestApp), AvaloniaTestIsolationLevel.PerAssembly));

    /// <summary>Runs the test body on the UI thread of the session; a body that hangs fails after two minutes.</summary>
    public static Task Run(Func<Task> body) =>
        Session.Value.Dispatch(async () => { await body(); return true; }, CancellationToken.None).WaitAsync(TimeSpan.FromMinutes(2));

    /// <summary>Waits until the probe holds; fails with the description after the time-out.</summary>
    public static async Task Until(Func<bool> probe, Func<string> what)
    {
        var end = DateTime.UtcNow + Timeout;
        while (!probe())
        {
            Assert.True(DateTime.UtcNow < end, "Timed out waiting: " + what());
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Has a desktop lifetime, as the program has, but no main window unless a test sets one (code
    /// that shows a question over the program's main window asks the lifetime for it); it never
    /// shuts the session down.
    /// </summary>
    public sealed class TestApp : Avalonia.Application
    {
        public override void RegisterServices()
        {
            ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            base.RegisterServices();
        }
    }

    /// <summary>An agent that keeps what it is sent, at once.</summary>
    internal sealed class Recorder<T> : IAgent<T>
    {
        private readonly ConcurrentQueue<T> _items = new();
        public IReadOnlyList<T> Items => [.. _items];
        public string Name => typeof(T).Name;
        public Task Send(T message) { _items.Enqueue(message); return Task.CompletedTask; }
        public StopWaiting Stop() => new(Task.CompletedTask);
    }
}
