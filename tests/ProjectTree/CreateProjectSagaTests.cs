/*
 * A2 from 008's side: CreateProjectOrchestrator, made by its factory, saves nothing (no unsaved
 * tabs, an unmodified project), stops device polling, resets, and has the real ProjectTree context
 * write the new project; the main presenter hears that the creation ended. The shell agents and
 * the reset-all saga are plain stand-ins.
 */
using AgentModel;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using Application;
using Application.Messages;
using Application.Messages.MainPresenter;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Messages.Events;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using SaveProjectIfModified = Application.Messages.ProjectTree.SaveProjectIfModified;

namespace Galtenix.Tests.ProjectTree;

public sealed class CreateProjectSagaTests
{
    [Fact]
    public async Task CreateProjectSaga_StopsPollingResets_AndProjectTreeWritesTheProject()
    {
        using var host = new ProjectTreeHost();
        var outcome = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        var factory = new CreateProjectOrchestratorFactory(host.Errors, host.Log, host.Bus,
            Agent.Start("document dock", _ => Task.CompletedTask, _ => Task.FromResult<object>(FList<TabData>.Empty)),
            Agent.Start("unsaved tabs", _ => Task.CompletedTask),
            Agent.Start("project tree", m => ((SaveProjectIfModified)m).SaveAction(false)),
            new ReturnAddress("Application"), new ResetAllStandIn());

        await factory.Create(new CreateProjectContext(host.File, "DEMO", "demo.zip", "Standard", "Tester",
            Agent.Start("main presenter", m => Task.FromResult(outcome.TrySetResult(m))), new CompletionHeader())).Start();

        Assert.IsType<ProjectCreationEnded>(await outcome.Task.WaitAsync(TimeSpan.FromSeconds(60)));
        Assert.Single(host.Heard.OfType<DeviceCommands.StopDevicePollingCommand>());
        Assert.Equal(host.File, (await host.Next<ProjectCreatedEvent>()).FileName);
        Assert.Contains("\"DEMO\"", File.ReadAllText(host.File));
    }

    private sealed class ResetAllStandIn : IResetAllOrchestratorFactory
    {
        public IOrchestrator Create(ResetAllContext context) => new Done(context.Trigger);

        private sealed class Done(Trigger trigger) : IOrchestrator
        {
            public Task Send(object message) => Task.CompletedTask;
            public Task<TResult> Ask<TResult>(object message) => throw new NotSupportedException();
            public Task Start() => trigger.Signal();
        }
    }
}
