/*
 * Builds a Ninject kernel from InjectModule plus the host's error, log and event agents, then
 * takes the two message adapters and two document factories from it once and hands those same
 * instances to the editor on every call. It also supplies a presenter-to-view name mapping and
 * adds the TreeDataGrid Fluent theme to the running application's styles.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Styling;
using EditorModule.MessageSystem;
using Ninject;
using TaskManager.Infrastructure.Adapters;
using AgentModel.Contract;
using FunctionalProgramming;

namespace TaskManager;

public class CompositionRoot : PluginCompositionRoot
{
    private readonly TaskMessageAdapter _taskMessageAdapter;
    private readonly TaskManagerMessageAdapter _taskManagerMessageAdapter;
    private readonly TaskDocumentFactory _taskDocumentFactory;
    private readonly TaskManagerDocumentFactory _taskManagerDocumentFactory;

    public CompositionRoot(IAgent<System.Exception> errorHandler, IAgent<LogMessage> logAgent,
        IEventHandler eventHandler, MessageBus.IMessageBus messageBus)
    {
        var kernel = new StandardKernel(new InjectModule());
        // The host's agents are bound here, after the module loads but before any Get, because the
        // module's event store, dispatcher and domain handlers read them from the kernel when
        // first activated.
        kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
        kernel.Bind<IAgent<System.Exception>>().ToConstant(errorHandler).InSingletonScope();
        kernel.Bind<IEventHandler>().ToConstant(eventHandler).InSingletonScope();
        kernel.Bind<MessageBus.IMessageBus>().ToConstant(messageBus).InSingletonScope();
        _taskMessageAdapter = kernel.Get<TaskMessageAdapter>();
        _taskManagerMessageAdapter = kernel.Get<TaskManagerMessageAdapter>();
        _taskDocumentFactory = kernel.Get<TaskDocumentFactory>();
        _taskManagerDocumentFactory = kernel.Get<TaskManagerDocumentFactory>();
        // Only names in the adapters namespace map; every "Presenter" becomes "View", so
        // TaskManager.Infrastructure.Adapters.TaskPresenter yields
        // TaskManager.Infrastructure.Details.Views.TaskView, and other names yield null.
        ViewLocator = new CachedViewLocator(s =>
        {
            if (!s.Contains("TaskManager.Infrastructure.Adapters"))
                return null;
            return s.Replace("TaskManager.Infrastructure.Adapters", "TaskManager.Infrastructure.Details.Views").Replace("Presenter", "View");
        });

        // When no application is running, the null-conditional skips adding the style.
        Prelude.Some(new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml"))
            .Tap((uri) => Avalonia.Application.Current?.Styles.Add(new StyleInclude(uri) { Source = uri }));
    }

    public override IEnumerable<IMessageConsumer> GetMessageConsumersV2()
    {
        yield return _taskMessageAdapter;
        yield return _taskManagerMessageAdapter;
    }

    public override IEnumerable<IDocumentFactoryV2> GetDocumentFactoryV2()
    {
        yield return _taskDocumentFactory;
        yield return _taskManagerDocumentFactory;
    }

    public override IDataTemplate ViewLocator { get; }
}
